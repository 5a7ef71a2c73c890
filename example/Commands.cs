using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The typed commands: "click X Y" taps screen pixel X, Y in the next frame; "key NAME" presses a
/// KeyCode; "OBJECT.Method [arg]" does what a button or toggle wired in the scene does, calling that
/// public method on the scripts of the active object named OBJECT; "wait S" lets S seconds pass.
/// </summary>
public static class Commands
{
	/// <summary>Applies one command and gives the seconds to wait before the next.</summary>
	public static float Run(string line)
	{
		var words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return 0;
		}
		switch (words[0])
		{
			case "click" when words.Length == 3:
				Input.Tap(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
				return 0;
			case "key" when words.Length == 2 && System.Enum.TryParse<KeyCode>(words[1], out var key):
				Input.Press(key);
				return 0;
			case "wait" when words.Length == 2:
				return float.Parse(words[1], CultureInfo.InvariantCulture);
		}
		var dot = words[0].LastIndexOf('.');
		var target = dot > 0 ? GameObject.Find(words[0].Substring(0, dot)) : null;
		if (target == null)
		{
			Debug.Log("unknown command or no active object: " + line);
			return 0;
		}
		var method = words[0].Substring(dot + 1);
		var called = false;
		foreach (var script in target.GetComponents<MonoBehaviour>())
		{
			var info = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
				.FirstOrDefault(m => m.Name == method && m.GetParameters().Length == words.Length - 1);
			if (info != null)
			{
				var args = words.Skip(1).Select((w, i) => System.Convert.ChangeType(w, info.GetParameters()[i].ParameterType, CultureInfo.InvariantCulture)).ToArray();
				Engine.Call(script, info, args);
				called = true;
			}
		}
		if (!called)
		{
			Debug.Log("no script on " + target.name + " has a public " + method + " taking " + (words.Length - 1) + " arguments");
		}
		return 0;
	}
}

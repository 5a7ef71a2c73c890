using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the example's scenes in this process as a fresh start of the program would, with its data in
/// a new temporary folder, stepping the frames without waiting in real time; typed commands go
/// through the example's Commands, and what the program prints is read back.
/// </summary>
public sealed class Play
{
	public readonly string Data;
	readonly StringWriter screen = new StringWriter();
	int read;

	public Play(int width = Scenes.ScreenWidth, int height = Scenes.ScreenHeight)
	{
		Data = Directory.CreateTempSubdirectory("game").FullName;
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Data);
		Config.SOUND_ENABLED = true;
		Config.COLOR_SCHEME = 0;
		Config.AI_DIFFICULTY = 0;
		Config.LOAD_SAVED_GAME = false;
		Config.ResetConfigData();
		PreloaderScript.SCENE_TO_LOAD = "Main";
		PreloaderScript.EXTRA_FILE_PATH = "SD/";
		Engine.quit = false;
		Scenes.Register();
		Screen.SetResolution(width, height, false);
		UnityEngine.Random.InitState(7);
		Console.SetOut(screen);
	}

	public Play Start(string scene = "MainMenu")
	{
		Engine.LoadScene(scene);
		Frames(1);
		return this;
	}

	/// <summary>Runs the commands, one a line, each followed by a frame; gives what was printed meanwhile.</summary>
	public string Do(string commands)
	{
		foreach (var line in commands.Split('\n', StringSplitOptions.RemoveEmptyEntries))
		{
			Frames(1 + (int)Math.Round(Commands.Run(line.Trim()) * 60));
		}
		var text = screen.ToString();
		var since = text.Substring(read);
		read = text.Length;
		return since;
	}

	public void Frames(int count)
	{
		for (int i = 0; i < count && !Engine.quit; i++)
		{
			Engine.Frame();
		}
	}

	/// <summary>Steps frames until the condition holds, at most the given game seconds.</summary>
	public bool Until(Func<bool> condition, float seconds = 30)
	{
		for (int i = 0; i < seconds * 60; i++)
		{
			if (condition())
			{
				return true;
			}
			Frames(1);
		}
		return condition();
	}

	public static string Click(int i, int j) => "click " + (78 + 63 * i) + " " + (191 + 63 * j);

	public static GameObject Shown(string name) => GameObject.Find(name);

	public static PlayerScript Player(int index) => GameObject.Find(index == 0 ? "Player1" : "Player2").GetComponent<PlayerScript>();

	public static PieceScript PieceAt(int i, int j) =>
		new[] { 0, 1 }.SelectMany(p => Player(p).Pieces()).FirstOrDefault(p => p.position == new Vector2(i, j));

	public static CellScript Cell(int i, int j) =>
		GameObject.FindGameObjectsWithTag("Cell").Select(g => g.GetComponent<CellScript>()).First(c => c.position == new Vector2(i, j));

	public static T Board<T>(string field) =>
		(T)typeof(BoardScript).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(BoardScript.instance);

	public bool Ended => BoardScript.instance != null && Board<bool>("gameEnded");

	/// <summary>Steps until the player may move again (or the game has ended).</summary>
	public bool PlayersTurn(float seconds = 30) => Until(() => Ended ||
		(Board<int>("playerToMove") == 0 && Board<int>("gameState") == 0 && !Config.INTERACTION_IS_FORBIDDEN && !Shown("challengePopup")), seconds);

	/// <summary>A saved game for a difficulty key, stored as GameDataScript stores it.</summary>
	public static void SavedGame(string difficulty, int moves, params (int type, int savedType, int player, int x, int y)[] pieces)
	{
		var icons = new ArrayList(pieces.Select(p => new Hashtable { { "type", p.type }, { "possibleType", p.savedType }, { "player", p.player }, { "x", p.x }, { "y", p.y } }).ToArray());
		PlayerPrefs.SetString("saved_game_" + difficulty, MiniJSON.jsonEncode(new Hashtable { { "movesMade", moves }, { "icons", icons } }));
		PlayerPrefs.Save();
	}

	/// <summary>Opens the saved easy, expert or master game from the main menu.</summary>
	public string Continue(string level)
	{
		Start();
		return Do("MainMenu.GoToSinglePlayerMenu\nMainMenu.Start" + level + "Game\nMainMenu.ContinueSavedGame\nwait 0.5");
	}

	/// <summary>Runs the program itself, with typed input and this test's data folder, to its end; gives what it printed.</summary>
	public static string Program(string data, string input)
	{
		using var program = new Instance(Instance.FreePort(), data);
		program.Type(input);
		return program.Finish();
	}
}

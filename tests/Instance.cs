using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// One running process of the program, fed typed commands as a user types them, and read as a user
/// reads its screen: WaitFor looks for a line after what was read before.
/// </summary>
public sealed class Instance : IDisposable
{
	readonly Process process;
	public readonly string Data;
	readonly StringBuilder screen = new StringBuilder();
	int read;

	public Instance(int port, string data = null)
	{
		Data = data ?? Directory.CreateTempSubdirectory("game").FullName;
		var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
		};
		start.Environment["GAME_DATA_PATH"] = Data;
		start.Environment["PHOTON_PORT"] = port.ToString();
		process = Process.Start(start);
		process.OutputDataReceived += (_, line) => { lock (screen) screen.AppendLine(line.Data); };
		process.BeginOutputReadLine();
	}

	public static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public void Type(string commands)
	{
		foreach (var line in commands.Split('\n', StringSplitOptions.RemoveEmptyEntries))
		{
			process.StandardInput.WriteLine(line.Trim());
		}
	}

	/// <summary>Waits until the program prints the text after what was read before; gives all printed up to it.</summary>
	public string WaitFor(string text, int seconds = 30)
	{
		for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds; Thread.Sleep(20))
		{
			lock (screen)
			{
				var all = screen.ToString();
				var at = all.IndexOf(text, read, StringComparison.Ordinal);
				if (at >= 0)
				{
					var seen = all.Substring(read, at + text.Length - read);
					read = at + text.Length;
					return seen;
				}
			}
		}
		lock (screen)
		{
			Assert.Fail("not printed: " + text + "\n--- after:\n" + screen.ToString().Substring(read));
		}
		return null;
	}

	/// <summary>Ends the input and waits for the program to end; gives all it printed.</summary>
	public string Finish()
	{
		process.StandardInput.Close();
		Assert.True(process.WaitForExit(120000));
		process.WaitForExit();
		return Screen;
	}

	public string Screen { get { lock (screen) return screen.ToString(); } }

	/// <summary>Holds the process still, as a peer that does not answer, for the given seconds.</summary>
	public void Stall(int seconds)
	{
		Process.Start("kill", "-STOP " + process.Id).WaitForExit();
		Thread.Sleep(seconds * 1000);
		Process.Start("kill", "-CONT " + process.Id).WaitForExit();
	}

	public void Dispose()
	{
		process.Kill(true);
		process.Dispose();
	}
}

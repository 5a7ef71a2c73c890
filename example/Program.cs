// Starts the game at the main menu and runs 60 frames a second, taking one typed command a line
// from standard input (see Commands). The end of input, or Application.Quit, ends the program.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

Scenes.Register();
Engine.LoadScene("MainMenu");

var lines = new BlockingCollection<string>();
new Thread(() =>
{
	for (string line; (line = Console.ReadLine()) != null;)
	{
		lines.Add(line);
	}
	lines.CompleteAdding();
}) { IsBackground = true }.Start();

var clock = Stopwatch.StartNew();
float resumeAt = 0;
for (long frame = 1; !Engine.quit; frame++)
{
	if (Time.time >= resumeAt)
	{
		if (lines.TryTake(out var line))
		{
			Console.WriteLine("> " + line);
			resumeAt = Time.time + Commands.Run(line);
		}
		else if (lines.IsCompleted)
		{
			break;
		}
	}
	Engine.Frame();
	var ahead = frame * 1000 / 60 - clock.ElapsedMilliseconds;
	if (ahead > 0)
	{
		Thread.Sleep((int)ahead);
	}
}

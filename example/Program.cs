// The program's start. Unity loads the first scene, wires it and runs its frames; here this does that host's part and
// no more: it loads level 0 (the licence screen), then reads the user's acts from standard input, one a line, delivers
// each, runs frames until the game waits again and prints what the screen shows.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		Host.Setup(Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Environment.CurrentDirectory, "persistent"));
		Host.LoadLevel(0);
		Host.Settle();
		Host.PrintScreen(Console.Out);
		string line;
		while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			Host.Act(line);
			Host.Settle();
			Host.PrintScreen(Console.Out);
		}
		return 0;
	}
}

// The start: builds the scene, then reads the user's commands, one a line, and runs frames in real time.
// PARSE_SERVER sets the server stand-in's address (default http://127.0.0.1:1337/1/); GAME_DATA_PATH the data folder.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
	public static void Main()
	{
		string server = Environment.GetEnvironmentVariable("PARSE_SERVER") ?? "http://127.0.0.1:1337/1/";
		Scene.Build(null, server);
		Host.realTime = true;
		Host.Frames(1);
		Console.WriteLine("Commands: wait S, click NAME, tap X Y, drag X1 Y1 X2 Y2, background, foreground, look, quit");
		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			try {
				float[] n = new float[w.Length - 1];
				for (int i = 1; i < w.Length && w[0] != "click"; i++) n[i - 1] = float.Parse(w[i], CultureInfo.InvariantCulture);
				switch (w[0] + "/" + n.Length) {
				case "wait/1": Host.Wait(n[0]); break;
				case "click/1": if (!Host.Click(w[1])) Console.WriteLine("no button " + w[1] + " takes input now"); break;
				case "tap/2": Host.Tap(n[0], n[1]); break;
				case "drag/4": Host.Drag(n[0], n[1], n[2], n[3]); break;
				case "background/0": EngineHost.ApplicationPause(true); break;
				case "foreground/0": EngineHost.ApplicationPause(false); break;
				case "look/0": Console.Write(Host.Look()); break;
				case "quit/0": return;
				default: Console.WriteLine("unknown command: " + line); break;
				}
			} catch (FormatException) {
				Console.WriteLine("unknown command: " + line);
			}
		}
	}
}

// The start (player/): does Unity's part for the reader or the editor — settings, the scene, the frame loop — and reads
// commands (Commands.cs) from --script or standard input between frames.
//   dotnet run --project player -- reader|editor --server http://127.0.0.1:5080 --data DIR [--script FILE] [--settings FILE]
//   dotnet run --project player -- --scene Type[,Type...] --data DIR [...]
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Each frame is handed 1/30 s, and the loop below sleeps to keep frames about that far apart
	/// in real time.
	/// </summary>
	const float FrameTime = 1f / 30f;

	public static int Main(string[] args)
	{
		string program = null, server = null, data = null, script = null, settings = null, scene = null;
		for (int i = 0; i < args.Length; i++)
		{
			// When a flag is the last argument its value is null, and the i++ then ends the loop.
			string value = i + 1 < args.Length ? args[i + 1] : null;
			switch (args[i])
			{
				case "--server": server = value; i++; break;
				case "--data": data = value; i++; break;
				case "--script": script = value; i++; break;
				case "--settings": settings = value; i++; break;
				case "--scene": scene = value; i++; break;
				default:
					if (args[i] == "reader" || args[i] == "editor") program = args[i];
					else { Console.Error.WriteLine("Unknown argument " + args[i]); return Usage(); }
					break;
			}
		}
		if (data == null && scene != null) data = Path.Combine(Path.GetTempPath(), "player-scene");
		// Exactly one of reader/editor and --scene must be given: the two null tests being equal
		// means both or neither was.
		if ((program == null) == (scene == null) || data == null) return Usage();
		// FindType returns null for an unknown name, and IsAssignableFrom(null) is false, so
		// unknown names are reported here too.
		string notComponent = scene?.Split(',').Select(n => n.Trim()).FirstOrDefault(n => !typeof(Component).IsAssignableFrom(SceneBuilder.FindType(n)));
		if (notComponent != null) { Console.Error.WriteLine("Not a component type: " + notComponent); return Usage(); }

		SceneBuilder.Setup(data, server, settings);
		Console.Out.WriteLine("Player: " + (program ?? "scene " + scene) + ", server " + SceneBuilder.Server + ", data " + Application.dataPath);
		if (program != null) SceneBuilder.Build(program);
		else SceneBuilder.Build(scene.Split(',').Select(n => SceneBuilder.FindType(n.Trim())).ToArray());

		var lines = new BlockingCollection<string>();
		// Lines are read on their own thread into the queue, so the frame loop never blocks on
		// input; CompleteAdding lets the loop see the end of the script.
		var reader = new Thread(() =>
		{
			TextReader input = script != null ? new StreamReader(script) : Console.In;
			for (string line; (line = input.ReadLine()) != null;) lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true };
		reader.Start();

		var clock = Stopwatch.StartNew();
		double waitUntil = 0, next = FrameTime;
		Engine.RunFrame(FrameTime); // the first frame (Start) comes before any input, as in Unity
		while (!Engine.QuitRequested)
		{
			// TryTake does not block: with no line ready a frame still runs. After "wait 0.5",
			// waitUntil is now plus 0.5, so about 15 frames pass before the next line is taken.
			while (clock.Elapsed.TotalSeconds >= waitUntil && !Engine.QuitRequested && lines.TryTake(out string line))
			{
				float r = Commands.Run(line);
				if (r < 0) { Engine.Quit(); break; }
				if (r > 0) waitUntil = clock.Elapsed.TotalSeconds + r;
			}
			if (Engine.QuitRequested) break;
			// Input is over and no wait is pending: one last frame lets the final command take
			// effect, then the player quits.
			if (lines.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil)
			{
				Engine.RunFrame(FrameTime);
				Engine.Quit();
				break;
			}
			Engine.RunFrame(FrameTime);
			next += FrameTime;
			double sleep = next - clock.Elapsed.TotalSeconds;
			// When behind, frames run back to back to catch up; more than a second behind, the
			// schedule restarts from now.
			if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
			else if (sleep < -1) next = clock.Elapsed.TotalSeconds;
		}
		Console.Out.WriteLine("Player: quit");
		Console.Out.Flush();
		return 0;
	}

	static int Usage()
	{
		Console.Error.WriteLine("usage: player reader|editor --server http://127.0.0.1:5080 --data DIR [--script FILE] [--settings FILE]");
		Console.Error.WriteLine("       player --scene Type[,Type...] --data DIR [--server URL] [--script FILE] [--settings FILE]");
		// Exit code 2 marks bad arguments.
		return 2;
	}
}

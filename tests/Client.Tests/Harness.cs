using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a job as the program does: a backend stand-in on a free loopback port with its seed data, the player's
/// settings and scene for the reader or the editor, and the frame loop. Each test gets fresh state.
/// </summary>
public class Harness : IDisposable
{
	public readonly string Dir;
	public readonly Backend Server;
	public readonly string Url;

	public Harness(string program = null)
	{
		Engine.Reset();
		Dir = Path.Combine(Path.GetTempPath(), "client-tests", Guid.NewGuid().ToString("N"));
		int port = FreePort();
		Directory.CreateDirectory(Path.Combine(Dir, "server"));
		Backend.WriteSettings(Path.Combine(Dir, "settings.json"), port);
		Server = new Backend(Path.Combine(Dir, "server"), Path.Combine(Dir, "settings.json"), port);
		Server.Prepare(true);
		new Thread(Server.Run) { IsBackground = true }.Start();
		Url = "http://127.0.0.1:" + port;
		SceneBuilder.Setup(Path.Combine(Dir, "client"), Url, Path.Combine(Dir, "settings.json"));
		if (program != null) SceneBuilder.Build(program);
	}

	/// <summary>Runs frames until done() holds (game time, at most maxSeconds); fails the test with the reason otherwise.</summary>
	public void Until(Func<bool> done, string what, float maxSeconds = 20f)
	{
		if (!Engine.RunUntil(done, maxSeconds)) throw new Xunit.Sdk.XunitException("Timed out waiting for: " + what);
	}

	/// <summary>Runs frames for the given game time.</summary>
	public void Frames(float seconds)
	{
		Engine.RunUntil(() => false, seconds);
	}

	/// <summary>One line of the player's command language (call, set, key, show...).</summary>
	public void Do(string line)
	{
		float wait = Commands.Run(line);
		if (wait > 0) Frames(wait);
	}

	public static T Find<T>() where T : Component
	{
		return (T)SceneBuilder.FindOne(typeof(T));
	}

	static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	public void Dispose()
	{
		Engine.Reset();
	}
}

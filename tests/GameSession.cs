using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The jobs' tests share one run of the program, as the host starts it: the game server stand-in on a free port,
/// the scene table, the front end loaded and booted up to the quest map.</summary>
[CollectionDefinition("Jobs")]
public class JobsCollection : ICollectionFixture<GameSession> { }

public class GameSession : IDisposable
{
	readonly Process mServer;

	public GameSession()
	{
		EngineLoop.Reset();
		EngineLoop.Exceptions.Clear();
		EngineLoop.PersistentDataPath = Path.Combine(Path.GetTempPath(), "job-tests-" + Guid.NewGuid().ToString("N"));
		// The server is in maintenance while this file exists.
		Environment.SetEnvironmentVariable("GAME_SERVER_MAINTENANCE", Path.Combine(EngineLoop.PersistentDataPath, "maintenance"));
		mServer = Scenes.StartServer(false);
		Scenes.Fill();
		Application.LoadLevel(Scenes.FrontEnd);
		RunUntil(() => PlayerInfoScript.GetInstance().isInitialized && HomeScreenController.Instance != null
			&& !HomeScreenController.Instance.LoadScreen.activeSelf, 60f);
	}

	/// <summary>Runs frames until the condition holds. The server answers in real time, so the game's time keeps to it:
	/// each frame lasts as long as the last one took, 1/30 s at most.</summary>
	public void RunUntil(Func<bool> done, float seconds = 20f)
	{
		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		while (!done())
		{
			if (clock.Elapsed.TotalSeconds > seconds)
				throw new TimeoutException("the game did not get there in " + seconds + " s");
			Thread.Sleep(1);
			double now = clock.Elapsed.TotalSeconds;
			EngineLoop.RunFrame((float)Math.Min(now - last, 1.0 / 30));
			last = now;
		}
	}

	public void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			EngineLoop.RunFrame(1f / 30f);
	}

	/// <summary>A tap, as the host takes it: the handler sent to the object holding the component.</summary>
	public void Tap(string component, string handler, int index = 0)
	{
		Program.Tap(new[] { component, handler, index.ToString() });
	}

	/// <summary>A tap while the server is in maintenance, answered by the maintenance popup.</summary>
	public void TapInMaintenance(string component, string handler)
	{
		string maintenance = Environment.GetEnvironmentVariable("GAME_SERVER_MAINTENANCE");
		File.WriteAllText(maintenance, string.Empty);
		try
		{
			Tap(component, handler);
			RunUntil(() => SimplePopupController.Instance.PopupRoot.activeSelf);
		}
		finally
		{
			File.Delete(maintenance);
		}
	}

	public void Dispose()
	{
		mServer.Kill();
		EngineLoop.Reset();
	}
}

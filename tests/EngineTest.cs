// Shared setup of the tests: each test begins on a fresh engine, service and store stand-in, with its own
// device folder (a temp persistentDataPath), and loads the main scene as the host does (host/MainScene.cs).
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Battleship.Data.Action;
using FENLEREN.Debugging;
using GameSparks.StandIn;
using Host;
using UnityEngine;
using UnityEngine.Purchasing;

public abstract class EngineTest : IDisposable
{
	/// <summary>The device folder (Application.persistentDataPath) of the test.</summary>
	protected readonly string m_Dir = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		EngineLoop.Reset();
		GSServer.Reset();
		StandInStore.Reset();
		Application.persistentDataPath = m_Dir;
		// Only a new process drops the listeners that an earlier test's GameController (which lives as long as
		// the app) left on this static event, with the game it held.
		typeof(DebugSystem).GetField("OnPreSendBugReport", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
	}

	public virtual void Dispose()
	{
		EngineLoop.Reset();
		GSServer.Reset();
		StandInStore.Reset();
		if (Directory.Exists(m_Dir)) Directory.Delete(m_Dir, true);
	}

	/// <summary>The main scene, inactive and wired, on a fresh app: ActionFactory's registry emptied as a new
	/// process has it (GameController.Start registers the action types anew).</summary>
	public static MainScene LoadScene()
	{
		foreach (string f in new[] { "s_Actions", "s_TypeToActionType" })
			((IDictionary)typeof(ActionFactory).GetField(f, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		return MainScene.Load();
	}

	/// <summary>The main scene loaded, woken and run for the given game time.</summary>
	public static MainScene Boot(float seconds = 1f)
	{
		MainScene scene = LoadScene();
		scene.Wake();
		EngineLoop.Run(seconds);
		return scene;
	}
}

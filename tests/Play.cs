using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test on a fresh player: its own profile folder and preferences, the example's scenes,
/// and a record of the game's events.
/// </summary>
static class Play
{
	public static readonly Vector3 SOURCE = new Vector3(-4, 1, 0), CONDUCTOR = new Vector3(0, 1, -8), DROP = new Vector3(0, 1, 0), BULB = new Vector3(4, 1, 0);
	public static readonly List<string> events = new List<string>();

	static Play()
	{
		EventManager.OnLevelStarted += level => events.Add("started");
		EventManager.OnLevelWon += level => events.Add("won");
		EventManager.OnLevelEnded += level => events.Add("ended");
		EventManager.OnEnergySourceFizzle += source => events.Add("fizzle");
		EventManager.OnCriticalEnergyMessageShown += () => events.Add("critical");
		EventManager.OnTutorialMessageShown += message => events.Add("tutorial shown");
		EventManager.OnTutorialMessageHidden += message => events.Add("tutorial hidden");
		EventManager.OnStatsScreenAnimationFinished += () => events.Add("stats done");
		EventManager.OnLightningStormArmed += manager => events.Add("armed");
		EventManager.OnLightningStormActivated += manager => events.Add("storm");
		EventManager.OnBatteryRechargePackUsed += () => events.Add("pack");
		EventManager.OnTutorialMessageAborted += message => events.Add("tutorial aborted");
	}

	public static Player Fresh(Action levelContent = null)
	{
		Host.Reset();
		ForgetProfile();
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		events.Clear();
		FlurryAndroid.events.Clear();
		GoogleIAB.Reset();
		FingerGestures.GlobalTouchFilter = null;
		Scenes.Register(levelContent);
		return new Player();
	}

	/// <summary>Drops the loaded profile, so the next use reads the file again.</summary>
	public static void ForgetProfile()
	{
		typeof(Profile).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public static Player MainMenu(Action<Profile> setup = null, Action levelContent = null)
	{
		Player p = Fresh(levelContent);
		if (setup != null) setup(Profile.Instance);
		Host.LoadScene(0);
		p.Until(() => !UnityEngine.Object.FindObjectOfType(typeof(ScreenSplash)));
		p.Frame();
		return p;
	}

	/// <summary>Plays from the main menu into a level until its controls show.</summary>
	public static Player Level(int level, Action<Profile> setup = null, Action levelContent = null)
	{
		Player p = MainMenu(setup, levelContent);
		p.Click("PlayButton");
		p.Click("1");
		p.Click(level.ToString() + "/LevelOpenButton");
		p.Until(() => p.Find("PauseButton").activeInHierarchy);
		return p;
	}

	public static T Get<T>(string name) where T : Component { return Player.Get<T>(name); }

	/// <summary>Drops the conductor between the cursor and the bulb and holds the cursor until the level is won.</summary>
	public static void Win(Player p)
	{
		p.Drag(Get<GameElement>("Conductor").position, DROP);
		HoldCursor(p, () => events.Contains("won"));
	}

	public static void HoldCursor(Player p, Func<bool> until)
	{
		p.Press(SOURCE);
		p.Until(() => { p.Hold(SOURCE); return until(); }, 10f);
		p.Lift(SOURCE);
	}

	public static object Field(object target, string name)
	{
		return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(target);
	}
}

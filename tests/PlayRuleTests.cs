/*
 * Checks the game's rules by building elements directly or playing scenes through the Play
 * helpers. Each case starts with Play.Fresh or Play.Level, which reset the host, point the profile
 * at a new folder and clear the shared Play.events list, so objects must be created after that
 * call. Component-level cases advance time with Host.Step, while scene cases drive input through a
 * Player and wait on events or powered states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The rules the level jobs rest on: connectivity, power states, element kinds, scoring, storms.
/// </summary>
public class PlayRuleTests
{
	/// <summary>
	/// Fills the graph's node, source and origin fields by hand and runs its connectivity pass, so
	/// flooding can be checked without a scene.
	/// </summary>
	class TestGraph : Graph
	{
		public void Run(List<Node> nodes, List<Node> sources, Node origin)
		{
			m_nodes = nodes;
			m_sources = sources;
			m_origin = origin;
			m_connectedEdges = new HashSet<Edge>();
			UpdateConnectivity();
		}
	}

	/// <summary>
	/// A bare node on its own GameObject; value is what it adds to the degree of the nodes it
	/// reaches, and exclusive sets m_exclusive.
	/// </summary>
	static Node MakeNode(string name, int value, bool exclusive = false)
	{
		Node node = new GameObject(name).AddComponent<Node>();
		node.value = value;
		node.m_exclusive = exclusive;
		return node;
	}

	[Fact]
	public void Graph_FloodsFromUnexcludedSourcesAndSumsNeighbourValues()
	{
		Play.Fresh();
		// Source reaches A, A reaches B and links back to Source, and Idle reaches C; Idle is a
		// source but excluded, so C must stay unconnected.
		Node source = MakeNode("Source", 1), a = MakeNode("A", 2), b = MakeNode("B", 5, true), idle = MakeNode("Idle", 1), c = MakeNode("C", 1);
		source.neighbors.Add(a);
		a.neighbors.Add(b);
		a.neighbors.Add(source);
		idle.neighbors.Add(c);
		idle.excluded = true;
		TestGraph graph = new GameObject("Graph").AddComponent<TestGraph>();

		graph.Run(new List<Node> { source, a, b, idle, c }, new List<Node> { source, idle }, source);

		// The expected degrees are the neighbours' values: A gets 1 from Source and B gets 2 from
		// A, over the two edges Source–A and A–B.
		Assert.True(a.connected && b.connected);
		Assert.False(c.connected);
		Assert.Equal(2, graph.edges.Count);
		Assert.Equal(1, a.degree);
		Assert.Equal(2, b.degree);
		Assert.Equal(2, source.degreeOut);
		Assert.Equal(1, a.degreeIn);
		Assert.True(b.origin);
		Assert.False(c.origin);
	}

	[Fact]
	public void Fence_StopsTheLinkAtItsSurface()
	{
		Player p = Play.Level(1, null, () =>
		{
			// The fence's collider is 0.2 thick at x = -2, between the source at x = -4 and the
			// drop point at x = 0, so its near face is at x = -2.1.
			GameObject fence = Scenes.Make("Fence", null, 12);
			fence.transform.position = new Vector3(-2, 1, 0);
			fence.AddComponent<BoxCollider>().size = new Vector3(0.2f, 2, 4);
		});
		p.Drag(Play.Get<GameElement>("Conductor").position, Play.DROP);
		p.Press(Play.SOURCE);
		p.Wait(1.5f);

		EnergySource source = Play.Get<EnergySource>("EnergySource");
		Assert.True(source.powered);
		Assert.False(Play.Get<GameElement>("Conductor").powered);
		// The link ends at a DummyNode on that face instead of at the conductor, which therefore
		// stays unpowered.
		Node end = Assert.Single(source.neighbors);
		Assert.Equal("DummyNode", end.name);
		Assert.Equal(-2.1f, end.position.x, 3);

		// A fence behind an exclusive node, still within the radius, doesn't shield it.
		p = Play.Level(1, null, () =>
		{
			// Exclusive1 is 3 units from the source with a fence further out behind it at z =
			// -4.5; Exclusive2 sits before a second fence at x = 2.5.
			Scenes.Element<GameElement>("Exclusive1", GameElementType.CONDUCTOR, new Vector3(-4, 1, -3), 8f).m_exclusive = true;
			Scenes.Element<GameElement>("Exclusive2", GameElementType.CONDUCTOR, new Vector3(1.5f, 1, -3), 0f).m_exclusive = true;
			GameObject fence = Scenes.Make("Fence", null, 12);
			fence.transform.position = new Vector3(-4, 1, -4.5f);
			fence.AddComponent<BoxCollider>().size = new Vector3(2, 2, 0.2f);
			fence = Scenes.Make("Fence", null, 12);
			fence.transform.position = new Vector3(2.5f, 1, -3);
			fence.AddComponent<BoxCollider>().size = new Vector3(0.2f, 2, 2);
		});
		p.Press(Play.SOURCE);
		p.Wait(1.5f);
		GameElement exclusive = Play.Get<GameElement>("Exclusive1");
		Assert.True(exclusive.powered);
		Assert.Contains(Play.Get<GameElement>("Exclusive2"), exclusive.neighbors);
	}

	[Fact]
	public void GameElement_PowersAtItsThresholdAfterItsDelaysAndBridgesFlickers()
	{
		// Threshold 2 with 0.2 s turn-on and turn-off delays.
		Play.Fresh();
		GameObject go = new GameObject("Heavy");
		go.AddComponent<BoxCollider>();
		GameElement element = go.AddComponent<GameElement>();
		element.m_powerThreshold = 2;
		element.m_turnOnDuration = 0.2f;
		element.m_turnOffDuration = 0.2f;
		Host.Step(0.1f);

		// Degree 1 is below the threshold, so no amount of time powers it.
		element.degree = 1;
		Host.Step(0.5f);
		Assert.False(element.powered);
		element.degree = 2;
		// After 0.2 s at degree 2 the delay hasn't fully passed; at 0.35 s it has.
		Host.Step(0.1f);
		Host.Step(0.1f);
		Assert.False(element.powered);
		Host.Step(0.15f);
		Assert.True(element.powered);

		// A 0.1 s drop to zero is shorter than the turn-off delay, and returning to 2 keeps it on,
		// so a flicker doesn't switch it off.
		element.degree = 0;
		Host.Step(0.1f);
		Assert.True(element.powered);
		element.degree = 2;
		Host.Step(0.01f);
		Host.Step(0.01f);
		Assert.True(element.powered);
		// 0.35 s at zero outlasts the 0.2 s delay and turns it off.
		element.degree = 0;
		Host.Step(0.1f);
		Host.Step(0.1f);
		Host.Step(0.15f);
		Assert.False(element.powered);

		// With a cursor connection required, degree alone no longer powers it.
		element.m_requiresCursorConnection = true;
		element.degree = 2;
		Host.Step(0.5f);
		Assert.False(element.powered);
	}

	[Fact]
	public void ElementKinds_FocusBeamReachesAlongItsTurretAndRailCarriesItsElement()
	{
		Player p = Play.Level(1, null, () =>
		{
			// Turned 90 degrees about Y, the beam faces +x along z = -3, where the bulb sits at x
			// = 8.
			FocusBeam beam = Scenes.Element<FocusBeam>("Beam", GameElementType.FOCUS_BEAM, new Vector3(-4, 1, -3), 0f);
			beam.transform.rotation = Quaternion.Euler(0, 90, 0);
			beam.m_aimingInputRadius = 0f;
			Scenes.Make("barrel", beam.transform);
			Scenes.Element<GameElement>("BeamBulb", GameElementType.LIGHT_BULB, new Vector3(8, 1, -3), 0f);

			GameElement carriage = Scenes.Element<GameElement>("Carriage", GameElementType.CONDUCTOR, new Vector3(0, 1, 12), 0f);
			// The start and end points sit at local x = -2 and +2, so the carriage runs from x =
			// -6 to x = -2.
			Rail rail = Scenes.Element<Rail>("Rail", GameElementType.RAIL, new Vector3(-4, 1, 3), 1f);
			rail.m_mountedElement = carriage;
			Scenes.Make("start", rail.transform).transform.localPosition = new Vector3(-2, 0, 0);
			Scenes.Make("end", rail.transform).transform.localPosition = new Vector3(2, 0, 0);
		});
		GameElement carried = Play.Get<GameElement>("Carriage");
		// The carriage was placed at z = 12 but is expected at the rail's x of -4 once mounted.
		Assert.Equal(-4f, carried.position.x, 3);

		// Holding the cursor must power the far bulb through the beam and move the carriage past x
		// = -2.5, near the rail's end.
		Play.HoldCursor(p, () => Play.Get<GameElement>("BeamBulb").powered && carried.position.x > -2.5f);
		Assert.True(carried.powered);
		// The conductor was never dragged, so the level's own bulb stays dark.
		Assert.False(Play.Get<GameElement>("LightBulb").powered);
	}

	[Fact]
	public void Level_IsNotWonWhileABrokenBulbIsPoweredAndTheLightTurnsRed()
	{
		// The broken bulb is at (2, 1, 3), near the drop point where the conductor goes.
		Player p = Play.Level(1, null, () => Scenes.Element<GameElement>("BrokenBulb", GameElementType.BROKEN_LIGHT_BULB, new Vector3(2, 1, 3), 0f));
		p.Drag(Play.Get<GameElement>("Conductor").position, Play.DROP);
		Play.HoldCursor(p, () => Play.Get<GameElement>("LightBulb").powered && Play.Get<GameElement>("BrokenBulb").powered);
		Assert.Equal(Color.red, Object.FindObjectOfType<Light>().color);
		Assert.DoesNotContain("won", Play.events);

		// Lifting a broken bulb that the cursor alone powered turns it off, so the light leaves red.
		p = Play.Level(1, null, () => Scenes.Element<GameElement>("BrokenBulb", GameElementType.BROKEN_LIGHT_BULB, new Vector3(-4, 1, 3), 0f).m_mobile = true);
		Play.HoldCursor(p, () => Play.Get<GameElement>("BrokenBulb").powered);
		p.Drag(Play.Get<GameElement>("BrokenBulb").position, new Vector3(-4, 1, 6));
		p.Wait(1.0f);
		Assert.NotEqual(Color.red, Object.FindObjectOfType<Light>().color);
	}

	[Fact]
	public void LevelStats_PayCompletionDetectorsAndPerfection()
	{
		// Three detectors with two powered and one idle conductor pay 70 coins without perfection;
		// an empty level pays 100 and is perfected.
		Assert.Equal(new[] { 70, 0 }, Score(3, 2, 1));
		Assert.Equal(new[] { 100, 1 }, Score(0, 0, 0));
	}

	/// <summary>Coins and perfection of a level with that many detectors, of them powered, and unpowered conductors.</summary>
	static int[] Score(int detectors, int powered, int idleConductors)
	{
		Play.Fresh();
		// The first detectors elements are light detectors and the rest conductors; the first
		// powered indices get degree 1.
		for (int i = 0; i < detectors + idleConductors; i++)
		{
			GameObject go = new GameObject("Element" + i);
			go.AddComponent<BoxCollider>();
			GameElement element = go.AddComponent<GameElement>();
			element.m_type = i < detectors ? GameElementType.LIGHT_DETECTOR : GameElementType.CONDUCTOR;
			element.degree = i < powered ? 1 : 0;
		}
		Level level = new GameObject("Level").AddComponent<Level>();
		Host.Step(0.1f);
		Host.Step(0.1f);
		Host.Step(0.1f);
		// Stats are ended directly, without playing the level to its end.
		level.stats.OnLevelEnded(level);
		Assert.Equal(idleConductors, level.stats.unusedGameElements);
		return new[] { level.stats.coins, level.stats.perfected ? 1 : 0 };
	}

	[Fact]
	public void StatsScreen_KeepsTheBestResultAndPerfectsACompletedLevel()
	{
		// Level 0 is already completed with 100 coins and 3 detectors, and level 1 perfected; the
		// storm tutorial flag is set.
		Player p = Play.Level(1, profile =>
		{
			profile.player.lightningStormTutorialShown = true;
			profile.levels.GetLevel(0).state = ProfileLevel.State.COMPLETED;
			profile.levels.GetLevel(0).coinsAwarded = 100;
			profile.levels.GetLevel(0).lightDetectorsActivated = 3;
			profile.levels.GetLevel(1).state = ProfileLevel.State.PERFECTED;
		});
		Play.Win(p);
		p.Until(() => Play.events.Contains("stats done"));

		// The win upgrades level 0 to PERFECTED but keeps its best coins and detectors, so nothing
		// new is paid.
		ProfileLevel level = Profile.Instance.levels.GetLevel(0);
		Assert.Equal(ProfileLevel.State.PERFECTED, level.state);
		Assert.Equal(100, level.coinsAwarded);
		Assert.Equal(3, level.lightDetectorsActivated);
		Assert.Equal("+0", p.Label("CoinsEarnedValue"));
		Assert.Equal(0, Profile.Instance.player.coins);
		// The next level's better state isn't lowered.
		Assert.Equal(ProfileLevel.State.PERFECTED, Profile.Instance.levels.GetLevel(1).state);
	}

	[Fact]
	public void LightningStorm_ArmsOnlyWithStockAndOncePerLevel()
	{
		Play.Level(1, profile => profile.player.lightningStormTutorialShown = true);
		LightningStormManager storms = Object.FindObjectOfType<LightningStormManager>();

		// A fresh profile has no storms in stock, so arming does nothing.
		storms.Arm();
		Assert.DoesNotContain("armed", Play.events);
		Profile.Instance.lightningStorms.count = 2;
		// Activating without arming spends nothing.
		storms.Activate();
		Assert.Equal(2, Profile.Instance.lightningStorms.count);
		storms.Arm();
		storms.Activate();
		Assert.Equal(1, Profile.Instance.lightningStorms.count);
		Assert.Contains("storm", Play.events);
		Play.events.Clear();
		// After one storm in this level, arming no longer works even with one left in stock.
		storms.Arm();
		Assert.DoesNotContain("armed", Play.events);
	}

	[Fact]
	public void Input_TouchesOverTheInterfaceAreFilteredOthersDriveTheCursorAndAnEmptyBatteryFizzles()
	{
		// A zero recharge rate keeps the battery from refilling during the test.
		Player p = Play.Level(1, profile => PlayerPrefs.SetFloat("RECHARGE_RATE_BASE", 0.0f));
		EnergySource source = Play.Get<EnergySource>("EnergySource");
		// The pause button's screen point comes from the UI camera, so the touch lands on the
		// interface and must not power the source.
		Vector2 overPauseButton = NGUITools.FindCameraForLayer(Scenes.UI_LAYER).WorldToScreenPoint(p.Find("PauseButton").transform.position);
		p.Touch(TouchPhase.Began, overPauseButton);
		p.Wait(1.0f);
		Assert.False(source.powered);
		p.Touch(TouchPhase.Ended, overPauseButton);

		Vector3 detector = Play.Get<GameElement>("LightDetector").position;
		p.Press(detector);
		p.Wait(1.0f);
		Assert.True(source.powered);
		// The source follows the press to the detector's x.
		Assert.Equal(detector.x, source.position.x, 1);

		// This little charge runs out within two held frames, which raises a fizzle and cuts the
		// source.
		Play.Get<BatteryManager>("BatteryManager").charge = 0.01f;
		p.Hold(detector);
		p.Hold(detector);
		Assert.Contains("fizzle", Play.events);
		Assert.False(source.powered);
	}

	[Fact]
	public void Tutorial_TriggersFireAfterTheirDelayAndAnAbortDisablesTheMessage()
	{
		Play.Fresh();
		GameObject go = new GameObject("Message");
		// The message shows 0.5 s after a level start, hides on a tap gesture and aborts on a zoom
		// change.
		Scenes.Make("ShowTriggers", go.transform).AddComponent<TutorialTriggerLevelStarted>().m_delay = 0.5f;
		Scenes.Make("HideTriggers", go.transform).AddComponent<TutorialTriggerTapGesture>();
		Scenes.Make("AbortTriggers", go.transform).AddComponent<TutorialTriggerCameraZoomChanged>().m_zoomLevel = -1f;
		TutorialMessage message = go.AddComponent<TutorialMessage>();
		Host.Step(0.1f);

		// An OK press before the message is showing must not prevent its later show.
		EventManager.RaiseOnMenuButtonPressed(null, "TutorialOKButton");
		EventManager.RaiseOnLevelStarted(null);
		// 0.3 s is short of the 0.5 s delay; another 0.3 s passes it.
		Host.Step(0.3f);
		Assert.DoesNotContain("tutorial shown", Play.events);
		Host.Step(0.3f);
		Assert.Contains("tutorial shown", Play.events);
		EventManager.RaiseOnMenuButtonPressed(null, "TutorialOKButton");
		Assert.Contains("tutorial hidden", Play.events);

		message.Reset();
		// The zoom trigger's level is -1, and a zoom of 0.3 fires the abort.
		EventManager.RaiseOnCameraZoomed(null, 0.3f);
		Assert.Contains("tutorial aborted", Play.events);
		message.Reset();
		Play.events.Clear();
		// After an abort, a new level start plus 0.6 s still shows nothing.
		EventManager.RaiseOnLevelStarted(null);
		Host.Step(0.6f);
		Assert.DoesNotContain("tutorial shown", Play.events);

		// A message that locked the camera gives it back when aborted while showing.
		Player p = Play.Level(1, null, () =>
		{
			// The level's own message is made to lock the camera and to abort when the conductor
			// is grabbed.
			TutorialMessage locking = Object.FindObjectOfType<TutorialMessage>();
			locking.m_lockCamera = true;
			Scenes.Make("AbortTriggers", locking.transform).AddComponent<TutorialTriggerGameElementGrabbed>().m_gameElement = Play.Get<GameElement>("Conductor");
		});
		CameraController camera = Object.FindObjectOfType<CameraController>();
		Assert.True(camera.locked);
		p.Drag(Play.Get<GameElement>("Conductor").position, Play.DROP);
		Assert.Contains("tutorial aborted", Play.events);
		// The abort happened while showing, so the camera is unlocked again.
		Assert.False(camera.locked);
	}
}

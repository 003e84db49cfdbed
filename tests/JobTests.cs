/*
 * End-to-end tests, one per job. Each test drives the game's scenes through a Player from the Play
 * helpers, which clicks named objects, sends touches and keys, waits a number of seconds, or steps
 * frames in Until until a condition holds. Play.MainMenu and Play.Level accept a callback that
 * adjusts the profile or PlayerPrefs first. Results are read from labels, active flags, the
 * profile, the Play.events strings and the analytics calls recorded in FlurryAndroid.events.
 */
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

/// <summary>
/// One test a job of ../shared/JOBS.md, played through the example's scenes with touches and clicks.
/// </summary>
public class JobTests
{
	[Fact]
	public void Start_ShowsTheSplashThenTheMainMenuWithCoinsStringsAndVolumes()
	{
		Player p = Play.Fresh();
		// The values are saved and the cached profile is dropped, so the start sequence has to
		// load them from the file.
		Profile.Instance.player.coins = 42;
		Profile.Instance.settings.musicVolume = 0.0f;
		Profile.Instance.Save();
		Play.ForgetProfile();

		Host.LoadScene(0);
		// 5.5 seconds after scene 0 loads, the splash is still up and has drawn the logo.
		p.Wait(5.5f);
		Assert.NotNull(Object.FindObjectOfType(typeof(ScreenSplash)));
		Assert.Contains(GUI.drawn, texture => texture.name == "Logo");
		p.Until(() => !Object.FindObjectOfType(typeof(ScreenSplash)));

		// The splash is gone only after at least 6 seconds since startup.
		Assert.True(Time.realtimeSinceStartup >= 6.0f);
		Assert.Equal("MainMenu", p.screen.name);
		Assert.Equal("42", p.Label("CoinCounterValue"));
		Assert.Equal("Play", p.Label("PlayButton/Label"));
		// The saved music volume of 0 reaches the music source when the main menu opens.
		Assert.Equal(0.0f, Play.Get<MusicManager>("MusicManager").audio.volume);
	}

	[Fact]
	public void Menus_LeadToTheLevelsWithLocksAndStarsFromTheProfileAndBack()
	{
		// Two of the first level's three light detectors are recorded as activated, so the second
		// star shows and the third stays hidden.
		Player p = Play.MainMenu(profile => profile.levels.GetLevel(0).lightDetectorsActivated = 2);
		p.Click("PlayButton");
		Assert.Equal("WorldSelectionScreen", p.screen.name);
		// "1" is the first world's button.
		p.Click("1");
		Assert.Equal("LevelSelection01", p.screen.name);
		Assert.True(p.Find("1/LevelOpenButton").activeSelf);
		Assert.True(p.Find("1/LevelStar2").activeSelf);
		Assert.False(p.Find("1/LevelStar3").activeSelf);
		// The second level is still locked in a new profile, so its open button is hidden and the
		// lock is shown.
		Assert.False(p.Find("2/LevelOpenButton").activeSelf);
		Assert.True(p.Find("2/LevelLocked").activeSelf);

		// Escape acts as the back button.
		p.Key(KeyCode.Escape);
		Assert.Equal("WorldSelectionScreen", p.screen.name);
		p.Click("BackButton");
		Assert.Equal("MainMenu", p.screen.name);
		p.Click("SettingsButton");
		p.Click("CreditsButton");
		Assert.Equal(Game.VERSION, p.Label("VersionLabel"));
		// The credits link passes its address to Application.OpenURL, which the stub records in
		// openedURL.
		p.Click("ButtonURL");
		Assert.Equal("http://www.gamestudio.example", Application.openedURL);
		p.Key(KeyCode.Escape);
		Assert.Equal("SettingsScreen", p.screen.name);
		// The store was opened from Settings, and Escape leaves it back to Settings.
		p.Click("CoinCounterButton");
		p.Key(KeyCode.Escape);
		Assert.Equal("SettingsScreen", p.screen.name);

		// Every localized label in the menu, inactive ones included, must show real text: not
		// empty and not the bracketed marker for a missing id.
		foreach (UILabel label in Object.FindObjectOfType<MenuManager>().GetComponentsInChildren<UILabel>(true).Where(l => l.GetComponent<MenuLocalization>()))
		{
			Assert.False(string.IsNullOrEmpty(label.text) || label.text.StartsWith("["), label.name + " shows " + label.text);
		}
	}

	[Fact]
	public void PlayingALevel_LightsTheBulbThroughTheDroppedConductorAndEndsTheLevel()
	{
		Player p = Play.Level(1);
		Play.Win(p);

		// Once the level is won, the bulb is powered; the stats screen and an "ended" event
		// follow.
		Assert.True(Play.Get<GameElement>("LightBulb").powered);
		p.Until(() => p.screen.name == "StatsScreen");
		Assert.Contains("ended", Play.events);
	}

	[Fact]
	public void MovingAnElement_OntoAnotherSlidesItBackAndOntoTheFloorKeepsIt()
	{
		Player p = Play.Level(1);
		GameElement conductor = Play.Get<GameElement>("Conductor");

		// The conductor is dropped on the bulb's spot. It is rejected and slides more than 1 unit
		// away, staying at height 1.
		p.Drag(conductor.position, Play.BULB);
		p.Wait(1.0f);
		Assert.True(Vector3.Distance(conductor.position, Play.BULB) > 1.0f);
		Assert.Equal(1.0f, conductor.position.y, 3);

		// On open floor the conductor stays within 0.2 of the drop point.
		p.Drag(conductor.position, Play.DROP);
		p.Wait(1.0f);
		Assert.True(Vector3.Distance(conductor.position, Play.DROP) < 0.2f);
	}

	[Fact]
	public void ElementKinds_LinkedTransmittersCarryPowerAcrossTheLevel()
	{
		// The third argument adds elements to the level before play: two transmitters linked to
		// each other both ways, and a bulb near the far one.
		Player p = Play.Level(1, null, () =>
		{
			Transmitter near = Scenes.Element<Transmitter>("NearTransmitter", GameElementType.TRANSMITTER, new Vector3(-4, 1, -4), 3f);
			Transmitter far = Scenes.Element<Transmitter>("FarTransmitter", GameElementType.TRANSMITTER, new Vector3(10, 1, 10), 3f);
			near.m_connectedTransmitters = new[] { far };
			far.m_connectedTransmitters = new[] { near };
			Scenes.Element<GameElement>("FarBulb", GameElementType.LIGHT_BULB, new Vector3(12, 1, 10), 0f);
		});

		// The cursor is held until the far bulb lights.
		Play.HoldCursor(p, () => Play.Get<GameElement>("FarBulb").powered);
		Assert.True(Play.Get<GameElement>("FarTransmitter").powered);
		// The level's own bulb stays dark, so the far bulb's power came over the transmitter link.
		Assert.False(Play.Get<GameElement>("LightBulb").powered);
	}

	[Fact]
	public void Battery_DrainsWhileFeedingAnEmptyBatteryFizzlesAndAPackRefillsIt()
	{
		Player p = Play.Level(1, profile =>
		{
			// A recharge rate of 0 stops the battery from refilling during the test, and one
			// recharge pack is on hand.
			PlayerPrefs.SetFloat("RECHARGE_RATE_BASE", 0.0f);
			profile.batteries.rechargePacks = 1;
		});
		BatteryManager battery = Play.Get<BatteryManager>("BatteryManager");
		Vector3 nearDetector = new Vector3(-1, 1, 3);
		p.Press(nearDetector);
		// The hold is repeated every frame until the nearby detector is powered.
		p.Until(() => { p.Hold(nearDetector); return Play.Get<GameElement>("LightDetector").powered; });
		Assert.True(battery.charge < battery.capacity);
		// The battery's charge is mirrored into the profile.
		Assert.Equal(battery.charge, Profile.Instance.batteries.charge);
		p.Lift(nearDetector);

		// With the charge at 0, tapping the source gives "fizzle" and "critical" events, and the
		// source stays unpowered.
		battery.charge = 0.0f;
		p.Press(Play.SOURCE);
		p.Lift(Play.SOURCE);

		Assert.Contains("fizzle", Play.events);
		Assert.Contains("critical", Play.events);
		Assert.False(Play.Get<EnergySource>("EnergySource").powered);
		// The recharge button's pressed sprite becomes visible.
		Assert.True(p.Find("RechargeButton/SpritePressed").activeSelf);

		// The pack fills the battery to capacity, and the pack count falls from 1 to 0.
		p.Click("RechargeButton");
		Assert.Equal(battery.capacity, battery.charge);
		Assert.Equal(0, Profile.Instance.batteries.rechargePacks);
	}

	[Fact]
	public void LightningStorm_ArmedAndActivatedThroughTheCursorPowersEveryBulbAndSpendsOne()
	{
		Player p = Play.Level(2, profile =>
		{
			// Level 2 needs the second level unlocked and one storm in stock.
			profile.levels.GetLevel(1).state = ProfileLevel.State.UNLOCKED;
			profile.lightningStorms.count = 1;
		});
		p.Click("LightningStormButton");
		Play.HoldCursor(p, () => Play.events.Contains("won"));

		Assert.True(Play.Get<GameElement>("LightBulb").powered);
		// The conductor stays unpowered, so the storm lights the bulb without passing through it.
		Assert.False(Play.Get<GameElement>("Conductor").powered);
		Assert.Equal(0, Profile.Instance.lightningStorms.count);
	}

	[Fact]
	public void Results_CountTheCoinsAndStarsUpdateTheProfileAndLeadToTheNextLevel()
	{
		Player p = Play.Level(1);
		Play.Win(p);
		p.Until(() => Play.events.Contains("stats done"));

		// The level pays 80 coins, and both the awarded and earned labels show it.
		Assert.Equal("80", p.Label("CoinsAwardedValue"));
		Assert.Equal("+80", p.Label("CoinsEarnedValue"));
		Assert.True(p.Find("Perfect").activeSelf);
		Assert.True(p.Find("StatsStar1").activeSelf);
		Assert.Equal(80, Profile.Instance.player.coins);
		// Completing level 1 marks it COMPLETED and unlocks level 2.
		Assert.Equal(ProfileLevel.State.COMPLETED, Profile.Instance.levels.GetLevel(0).state);
		Assert.Equal(ProfileLevel.State.UNLOCKED, Profile.Instance.levels.GetLevel(1).state);

		// A trip to the store and back does not award the coins again; the total stays at 80.
		p.Click("CoinCounterButton");
		p.Click("BackButton");
		Assert.Equal("+80", p.Label("CoinsEarnedValue"));
		Assert.Equal("80", p.Label("CoinCounterValue"));
		Assert.Equal(80, Profile.Instance.player.coins);
		Assert.Equal(ProfileLevel.State.COMPLETED, Profile.Instance.levels.GetLevel(0).state);

		// The finished level's stats object is kept so it can be checked after the next level
		// loads.
		LevelStats stats = Object.FindObjectOfType<Level>().stats;
		p.Click("NextButton");
		p.Until(() => Application.loadedLevel == 2);
		Assert.Equal("GameScreen", p.screen.name);
		// The finished level's stats stop listening once it is gone.
		p.Until(() => Play.events.Count(e => e == "started") == 2);
		Assert.True(stats.completed);
	}

	[Fact]
	public void Store_SellsABatteryPackForCoinsAfterConfirmation()
	{
		Player p = Play.MainMenu(profile => profile.player.coins = 1000);
		p.Click("CoinCounterButton");
		p.Frame();
		p.Click("UtilitiesButton");
		// The pack costs 900 of the 1000 coins, leaving 100.
		Assert.Equal("900", p.Label("BatteryPack1Button/PriceLabel"));
		p.Click("BatteryPack1Button");
		Assert.True(p.Find("PurchaseBuyButton").activeSelf);
		p.Click("PurchaseBuyButton");

		Assert.Equal(100, Profile.Instance.player.coins);
		// The pack count reaches 3 and is still 3 after a reload, so the purchase was saved.
		Assert.Equal(3, Profile.Instance.batteries.rechargePacks);
		Assert.Equal("100", p.Label("CoinCounterValue"));
		Play.ForgetProfile();
		Assert.Equal(3, Profile.Instance.batteries.rechargePacks);
	}

	[Fact]
	public void Camera_ZoomsInOnADoubleTapAndPansWithTwoFingers()
	{
		Player p = Play.Level(1);
		CameraController rig = Object.FindObjectOfType<CameraController>();
		// The level starts at zoom 0.3.
		Assert.Equal(0.3f, rig.zoom, 3);
		// An Ended touch with tapCount 2 over ground point (2, 0, 2) is a double tap, and it zooms
		// all the way in to 1.0 within a second.
		p.Touch(TouchPhase.Ended, Player.ScreenPoint(new Vector3(2, 0, 2)), default(Vector2), 2);
		p.Wait(1.0f);
		Assert.Equal(CameraController.ZoomLevel.IN, rig.zoomLevel);
		Assert.Equal(1.0f, rig.zoom);

		Vector3 before = rig.transform.position;
		Vector2 a = new Vector2(400, 300), b = new Vector2(600, 300), delta = new Vector2(30, 0);
		// Both fingers begin, then both move 30 px right in the next frame.
		p.Frame(new[] { new Touch { fingerId = 0, position = a, phase = TouchPhase.Began }, new Touch { fingerId = 1, position = b, phase = TouchPhase.Began } });
		p.Frame(new[] { new Touch { fingerId = 0, position = a + delta, deltaPosition = delta, phase = TouchPhase.Moved }, new Touch { fingerId = 1, position = b + delta, deltaPosition = delta, phase = TouchPhase.Moved } });
		// The camera's x decreases, so the camera moves opposite to the drag.
		Assert.True(rig.transform.position.x < before.x);
	}

	[Fact]
	public void Feedback_LightBoltsIndicatorAndMusicFollowThePlay()
	{
		Player p = Play.Level(1);
		Assert.Equal("GameTrack", Play.Get<MusicManager>("MusicManager").audio.clip.name);
		Light light = Object.FindObjectOfType<Light>();
		// The starting light intensity is the baseline for the brightening check.
		float dark = light.intensity;

		p.Press(Play.Get<GameElement>("Conductor").position);
		p.Frame();
		// Pressing the conductor shows the placement indicator's radius.
		Assert.True(Play.Get<PlacementIndicator>("PlacementIndicator").transform.FindChild("Radius").renderer.enabled);
		p.Lift(Play.Get<GameElement>("Conductor").position);
		p.Wait(0.5f);
		// The private line array is taken by reflection, so drawn points can be checked later.
		Vectrosity.VectorLine[] lines = (Vectrosity.VectorLine[])Play.Field(Object.FindObjectOfType<LightningBoltManager>(), "m_vectorLines");
		p.Drag(Play.Get<GameElement>("Conductor").position, Play.DROP);
		p.Press(Play.SOURCE);
		// The source is held every frame until the level is won and the light is brighter than at
		// the start.
		p.Until(() => { p.Hold(Play.SOURCE); return Play.events.Contains("won") && light.intensity > dark; });

		// The powered network has 3 edges, and the first bolt line has drawn points.
		Assert.Equal(3, Object.FindObjectOfType<Level>().edges.Count);
		Assert.True(lines[0].drawnPoints > 0);
		p.Lift(Play.SOURCE);
		p.Until(() => Play.events.Contains("ended"));
		p.Frame();
		// Once the level has ended, the light goes to 0.
		Assert.Equal(0.0f, light.intensity);
	}

	[Fact]
	public void Tutorial_ShowsAtTheStartAwardsStormsOnceAndHidesOnOk()
	{
		Player p = Play.Level(1);
		Assert.Contains("tutorial shown", Play.events);
		Assert.Contains("lightning storms", p.Label("TutorialFrame/Text"));
		// Showing the tutorial awards 2 lightning storms.
		Assert.Equal(2, Profile.Instance.lightningStorms.count);
		p.Click("TutorialOKButton");
		Assert.Contains("tutorial hidden", Play.events);

		p.Click("PauseButton");
		p.Click("ResetButton");
		// The loop stops either on a second tutorial or when the pause button is back. The next
		// assertions then prove that the reset showed no tutorial and awarded no storms again.
		p.Until(() => Play.events.Count(e => e == "tutorial shown") > 1 || p.Find("PauseButton").activeInHierarchy);
		Assert.Single(Play.events, "tutorial shown");
		Assert.Equal(2, Profile.Instance.lightningStorms.count);
	}

	[Fact]
	public void Analytics_LogsLevelStoreAndTutorialEvents()
	{
		Player p = Play.Level(1);
		Play.Win(p);
		p.Until(() => p.screen.name == "StatsScreen");
		p.Click("CoinCounterButton");

		// The level-complete event is both logged and ended under the name for level 1-1.
		Assert.Contains(FlurryAndroid.events, e => e.call == "log" && e.name == "LevelComplete_1-1");
		Assert.Contains(FlurryAndroid.events, e => e.call == "end" && e.name == "LevelComplete_1-1");
		Assert.Contains(FlurryAndroid.events, e => e.name == "Level end data" && e.parameters["Coins earned"] == "80");
		Assert.Contains(FlurryAndroid.events, e => e.name == "Tutorial L1-1\\TLightningStormTutorial");
		// The store event's name is spelled as the game sends it.
		Assert.Contains(FlurryAndroid.events, e => e.name == "Store entred" && e.parameters["Previous screen"] == "StatsScreen");
	}

	[Fact]
	public void Profile_IsSavedOnPauseLoadedAtStartAndReset()
	{
		Player p = Play.MainMenu();
		Profile.Instance.player.coins = 77;
		// Pausing the app saves the profile, so a reload keeps the 77 coins.
		Host.Pause(true);
		Play.ForgetProfile();
		Assert.Equal(77, Profile.Instance.player.coins);

		BatteryManager battery = Play.Get<BatteryManager>("BatteryManager");
		battery.charge = 80.0f;

		p.menu.SetScreen("DebugScreen");
		// The debug reset refills the battery to 100 and saves a new profile with 0 coins.
		p.Click("ResetButton");
		Assert.Equal(100.0f, battery.charge);
		Play.ForgetProfile();
		Assert.Equal(0, Profile.Instance.player.coins);
	}

	[Fact]
	public void Helpers_GiveStringsLevelNamesAndNumbers()
	{
		Play.MainMenu();
		// The format placeholder is returned as stored, not filled.
		Assert.Equal("World {0} completed", StringManager.Instance.GetString("MENU_STATS_WORLD_COMPLETED_LINE_2"));
		Assert.Null(StringManager.Instance.GetString("NO_SUCH_STRING"));
		WorldManager worlds = Object.FindObjectOfType<WorldManager>();
		// Level 2 is named "1-2" after the prefix, and level 3, which does not exist, gives an
		// empty string.
		Assert.Equal("Level 1-2", worlds.GetFormattedLevelName(2, "Level "));
		Assert.Equal(string.Empty, worlds.GetFormattedLevelName(3));
		// The digits are joined in order: "a1b2" → 12.
		Assert.Equal(12, Utils.GetIntFromString("a1b2"));
		Assert.Equal(50, Utils.ExtractItemAmountFromProductDescription("Get 50 coins"));

		GameObject texture = new GameObject("Texture");
		texture.AddComponent<TextureScaler>().m_rect = new Rect(0.5f, 0.5f, 0.25f, 0.5f);
		Host.Step(0.1f);
		// The inset is computed from the stub's fixed 1024 by 768 screen, so 384 depends on those
		// sizes.
		Assert.Equal(384.0f, texture.guiTexture.pixelInset.x);
	}
}

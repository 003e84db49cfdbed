// The host program: does Unity's part for the game's scripts (loads the scenes, runs the frames,
// feeds the player's touches and clicks) and plays one session, printing what the player sees.
using System;
using System.Linq;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Plays one scripted session from the splash screen to quitting. Each step waits on what the
	/// game shows through Player.Until, which throws a TimeoutException after 30 s of play.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Main and the helpers below share this one Player, so all of them drive the same frames.
		/// </summary>
		static readonly Player s_player = new Player();

		public static void Main()
		{
			// The scenes must be registered before Host.LoadScene(0) below asks for the splash
			// scene.
			Scenes.Register();
			GoogleIAB.AddProduct(new GoogleSkuInfo { productId = "coinspack1", title = "Coins", description = "Get 1000 coins now", price = "0.99$" });
			GoogleIAB.AddProduct(new GoogleSkuInfo { productId = "coinspack2", title = "Coins", description = "Get 5000 coins now", price = "3.99$" });
			// These handlers only print. Together with Show they make up the session's log.
			EventManager.OnMenuScreenShown += screen => Console.WriteLine("== " + screen.name);
			EventManager.OnLevelStarted += level => Console.WriteLine("   level {0} started", level.name);
			EventManager.OnGameElementActivated += element => Console.WriteLine("   {0} powered", element.name);
			EventManager.OnLightningStormActivated += storm => Console.WriteLine("   lightning storm: every bulb powered from above");
			EventManager.OnLevelWon += level => Console.WriteLine("   level won");
			EventManager.OnLevelEnded += level => Console.WriteLine("   level ended: {0} coins, {1}/{2} light detectors", level.stats.coins, level.stats.lightDetectorsActivated, level.stats.lightDetectorsTotal);
			Player p = s_player;

			Host.LoadScene(0);
			Console.WriteLine("== Splash");
			// The splash scene is over once no ScreenSplash object is left.
			p.Until(() => !UnityEngine.Object.FindObjectOfType(typeof(ScreenSplash)));
			Show("CoinCounterValue");
			p.Click("PlayButton");
			p.Click("1");
			// Goes from the main menu to world 1 to the first level button. When several objects
			// share a name, Find prefers one that has a UIButtonMessage.
			p.Click("LevelOpenButton");

			// Level 1: the tutorial message, then the conductor between the cursor and the bulb.
			PlayUntilHud();
			// The tutorial text is printed and dismissed only when its label holds text.
			if (p.Label("Text") != string.Empty)
			{
				Show("Text");
				p.Click("TutorialOKButton");
			}
			// Read once here and reused in level 2, because every level scene puts the energy
			// source at the same point.
			Vector3 cursor = Player.Get<EnergySource>("EnergySource").transform.position;
			// Moves the conductor from (0, 1, -8) to (0, 1, 0), which lies between the cursor at
			// (-4, 1, 0) and the bulb at (4, 1, 0).
			p.Drag(Player.Get<GameElement>("Conductor").transform.position, new Vector3(0, 1, 0));
			HoldCursorUntilWon(cursor);
			Results();
			p.Click("NextButton");

			// Level 2: pause, resume, then a lightning storm.
			PlayUntilHud();
			p.Click("PauseButton");
			Show("LevelName");
			p.Click("PlayButton");
			// The storm button is clicked only if the profile holds a storm, such as the ones
			// level 1's tutorial awards. Otherwise the conductor is dragged into place again.
			if (Profile.Instance.lightningStorms.count > 0)
			{
				p.Click("LightningStormButton");
			}
			else
			{
				p.Drag(Player.Get<GameElement>("Conductor").transform.position, new Vector3(0, 1, 0));
			}
			HoldCursorUntilWon(cursor);
			Results();
			Show("Line3");
			p.Click("NextButton");

			// The store: a battery pack costs more than was earned; a coin pack isn't paid for.
			Show("CoinCounterValue");
			p.Click("CoinCounterButton");
			p.Frame();
			p.Click("UtilitiesButton");
			p.Click("BatteryPack1Button");
			Show("ItemTitle", "ItemPrice");
			// Prints which of the two buttons the confirmation offers for the battery pack.
			Console.WriteLine("   buy offered: {0}, more coins offered: {1}", p.Find("PurchaseBuyButton").activeSelf, p.Find("PurchaseGetMoreCoinsButton").activeSelf);
			p.Click("PurchaseGetMoreCoinsButton");
			Show("CoinPack1Button/PriceLabel", "CoinPack1Button/AmountLabel");
			p.Click("CoinPack1Button");
			p.Frame();
			Show("MessageTitleLabel", "MessageLabel");
			p.Click("MessageBackButton");
			p.Click("BackButton");

			p.Click("SettingsButton");
			// Clicked only while it is shown. The volume printed next shows the result.
			if (p.Find("MusicOnButton").activeInHierarchy)
			{
				p.Click("MusicOnButton");
			}
			Console.WriteLine("   music volume: {0}", Player.Get<MusicManager>("MusicManager").audio.volume);
			p.Click("BackButton");
			p.Key(KeyCode.Escape);
			// After Escape, frames run until the host reports that the game has quit.
			p.Until(() => Host.quit);

			Profile profile = Profile.Instance;
			Console.WriteLine("Profile: {0} coins, music {1}, {2} lightning storms, battery {3:0} of capacity level {4}, {5} recharge packs",
				profile.player.coins, profile.settings.musicVolume, profile.lightningStorms.count, profile.batteries.charge, profile.batteries.capacityUpgrade, profile.batteries.rechargePacks);
			for (int i = 0; i < profile.levels.GetLevelNum(); i++)
			{
				ProfileLevel level = profile.levels.GetLevel(i);
				// Levels are printed from 1, though the profile counts them from 0.
				Console.WriteLine("  level {0}: {1}, {2} stars, best {3} coins", i + 1, level.state, level.lightDetectorsActivated, level.coinsAwarded);
			}
		}

		static void Show(params string[] labels)
		{
			// Newlines in a label are flattened so that each label prints on one line.
			foreach (string label in labels) Console.WriteLine("   {0}: {1}", label, s_player.Label(label).Replace("\n", " "));
		}

		/// <summary>Waits for the level's intro to end and the game screen's controls to show.</summary>
		static void PlayUntilHud()
		{
			// Find returns null until the game screen exists, so the null check must come before
			// activeInHierarchy.
			s_player.Until(() => s_player.Find("PauseButton") && s_player.Find("PauseButton").activeInHierarchy);
			Show("LevelName");
		}

		static void HoldCursorUntilWon(Vector3 cursor)
		{
			bool won = false;
			// A local handler that flips the flag. It is removed at the end so that later wins
			// don't write to this closure.
			EventManager.LevelWonEventHandler onWon = level => won = true;
			EventManager.OnLevelWon += onWon;
			s_player.Press(cursor);
			// Each check runs a frame with a stationary touch at the cursor before reading the
			// flag. Until adds a frame with no touch between checks.
			s_player.Until(() => { s_player.Hold(cursor); return won; });
			s_player.Lift(cursor);
			EventManager.OnLevelWon -= onWon;
		}

		static void Results()
		{
			s_player.Until(() => s_player.screen.name == "StatsScreen");
			// A fixed 8 s of play, about 240 frames at 1/30 s, passes on the stats screen before
			// its values are read.
			s_player.Wait(8f);
			Show("LevelName", "CoinsAwardedValue", "CoinsEarnedValue", "CoinCounterValue", "UnusedObjectsValue");
		}
	}
}

// The scenes of the game's build list, built from the project's own classes with just the objects
// and named children the scripts look up: what Unity's scene files would hold.
using System;
using System.Linq;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Builds each scene in code when Host loads it. Make and UI create the named objects that the
	/// scripts look up, while Screen, Element and the scene builders add the components and fields
	/// that those scripts read.
	/// </summary>
	public static class Scenes
	{
		/// <summary>
		/// These layer numbers are set on the objects built here. The menu camera culls to
		/// UI_LAYER, game element colliders sit on LOGICAL, their child colliders on VISUAL, and
		/// the level floor on FLOOR.
		/// </summary>
		public const int UI_LAYER = 5, LOGICAL = 8, VISUAL = 9, FLOOR = 11;

		/// <summary>
		/// Counts every button made across all screens. Button uses it to spread buttons along a
		/// row.
		/// </summary>
		static int s_buttons;
		/// <summary>
		/// Set by Register and run at the end of every Level build. It stays null when no extra
		/// content is given.
		/// </summary>
		static Action s_levelContent;

		/// <summary>
		/// Scene 0 the splash, 1 and 2 the levels, 3 the test level; "Main" is loaded by name. Extra
		/// level content, if given, is added to every level.
		/// </summary>
		public static void Register(Action levelContent = null)
		{
			// Stored before the scenes are registered, because the level builders read it whenever
			// a level loads.
			s_levelContent = levelContent;
			Host.RegisterScene(0, "Splash", Splash);
			Host.RegisterScene(1, "Level01", () => Level(true));
			Host.RegisterScene(2, "Level02", () => Level(false));
			Host.RegisterScene(3, "Zoo", () => Level(false));
			// Main takes index -1 because it is loaded by name and holds no place in the numbered
			// list.
			Host.RegisterScene(-1, "Main", MainScene);
			// Screens hide themselves in Start; the manager shows the first one after them.
			Host.SetExecutionOrder(typeof(MenuManager), 100);
		}

		public static GameObject Make(string name, Transform parent = null, int layer = 0)
		{
			GameObject go = new GameObject(name);
			// A child takes its parent's layer, and the layer argument is then ignored. Only root
			// objects use it.
			go.layer = parent != null ? parent.gameObject.layer : layer;
			if (parent != null)
			{
				go.transform.parent = parent;
				// A new child sits exactly at its parent's position and rotation.
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
			}
			return go;
		}

		/// <summary>
		/// Creates named children along paths such as "Meter0/FillNormal~". The last name may end in a
		/// mark: '#' a button, '$' a label, '%' a sprite, '~' a filled sprite, '@ID' a label showing
		/// the string ID.
		/// </summary>
		public static GameObject UI(GameObject root, params string[] paths)
		{
			foreach (string path in paths)
			{
				// Each part of the path is found or created in turn. "Meter0/FillNormal~" and
				// "Meter0/FillLow~" therefore share one Meter0 child.
				string[] names = path.Split('/');
				Transform t = root.transform;
				foreach (string part in names)
				{
					// Strips any "@ID" and every trailing mark from each part. For example,
					// "PlayButton/Label@MENU_MAIN_PLAY" walks "PlayButton" and then "Label".
					string name = part.Split('@')[0].TrimEnd('#', '$', '%', '~');
					// An existing child is reused, so calling UI again on the same root only adds
					// what is missing.
					t = t.FindChild(name) ?? Make(name, t).transform;
				}
				string last = names.Last();
				GameObject go = t.gameObject;
				// Only the last part's mark adds a component. '@' is tested first, so a path that
				// has both an ID and a mark gets just the localized label, with the ID as its
				// text.
				if (last.Contains('@')) go.AddComponent<MenuLocalization>().GetComponent<UILabel>().text = last.Split('@')[1];
				else if (last.EndsWith("#")) Button(go);
				else if (last.EndsWith("$")) go.AddComponent<UILabel>();
				else if (last.EndsWith("%")) go.AddComponent<UISprite>();
				else if (last.EndsWith("~")) go.AddComponent<UIFilledSprite>();
			}
			return root;
		}

		/// <summary>A button with its collider along the top edge, clear of the play area.</summary>
		static void Button(GameObject go)
		{
			go.AddComponent<UIImageButton>();
			// The collider is 40 by 40 units, which is what UICamera hits when a click lands on
			// the button.
			go.AddComponent<BoxCollider>().size = new Vector3(40, 40, 1);
			// Buttons line up at y = 350, stepping 48 units from x = -480 and wrapping every 20:
			// the 0th at -480, the 19th at 432, the 20th back at -480. Positions depend on build
			// order, not on the screen.
			go.transform.localPosition = new Vector3(-480 + 48 * (s_buttons++ % 20), 350, 0);
		}

		static GameObject Screen<T>(Transform root, string name, params string[] paths) where T : MenuScreen
		{
			GameObject go = Make(name, root);
			// The screen component is added before its children are built.
			go.AddComponent<T>();
			return UI(go, paths);
		}

		static void Splash()
		{
			ScreenSplash splash = Make("ScreenSplash").AddComponent<ScreenSplash>();
			// One 1x1 texture gives the splash a single image to show.
			splash.m_images = new[] { new Texture2D(1, 1) { name = "Logo" } };
			splash.m_blankBackground = new Texture2D(1, 1) { name = "Blank" };
			// The splash scene also builds the FileManager, which reports ready as soon as it
			// starts.
			Make("FileManager").AddComponent<FileManager>();
		}

		static void MainScene()
		{
			Make("Game").AddComponent<Game>();
			Make("AnalyticsManager").AddComponent<AnalyticsManager>();
			Make("BatteryManager").AddComponent<BatteryManager>();

			GameObject root = Make("UI Root", null, UI_LAYER);
			// The root is scaled by 2 / screen height, and the camera's orthographic size is 1, so
			// one UI unit is one pixel. At a 720-pixel height the view spans y from -360 to 360,
			// and buttons at 350 sit at the top edge.
			root.transform.localScale = Vector3.one * (2f / UnityEngine.Screen.height);
			root.AddComponent<MenuManager>().m_firstScreen = "MainMenu";
			GameObject cameraObject = Make("Camera", root.transform);
			// Puts the camera 1000 units in front of the UI plane, facing it.
			cameraObject.transform.localPosition = new Vector3(0, 0, -1000);
			Camera camera = cameraObject.AddComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = 1f;
			// This camera draws only objects on UI_LAYER, which every child of the root inherits
			// from it.
			camera.cullingMask = 1 << UI_LAYER;
			cameraObject.AddComponent<UICamera>();
			// World 1 covers levels 1 and 2, the two level scenes.
			Make("WorldManager", root.transform).AddComponent<WorldManager>().m_worlds = new[] { new WorldData { index = 1, firstLevel = 1, lastLevel = 2 } };
			MusicManager music = Make("MusicManager", root.transform).AddComponent<MusicManager>();
			music.m_menuTrack = new AudioClip { name = "MenuTrack" };
			music.m_gameTrack = new AudioClip { name = "GameTrack" };
			Make("DataManager", root.transform).AddComponent<DataManagerBase>();
			Make("StoreManager", root.transform).AddComponent<StoreManagerLoader>();
			Make("FingerGestures", root.transform).AddComponent<FingerGestures>();

			Screen<MainMenuScreen>(root.transform, "MainMenu", "PlayButton#", "PlayButton/Label@MENU_MAIN_PLAY", "StoreButton#",
				"StoreButton/Label@MENU_MAIN_STORE", "SettingsButton#", "SettingsButton/Label@MENU_MAIN_SETTINGS", "CoinCounterButton#", "CoinCounterValue$");
			Screen<WorldSelectionScreen>(root.transform, "WorldSelectionScreen", "Title@MENU_WORLD_SELECTION_TITLE", "BackButton#", "1#",
				"1/Label@MENU_WORLD_1", "CoinCounterButton#", "CoinCounterValue$");

			// The level button is built apart from the root and handed to Host.Prefab. Its layer
			// is set explicitly, since it has no parent to inherit one from.
			GameObject levelButton = Host.Prefab(UI(Make("LevelButton", null, UI_LAYER), "LevelOpenButton#", "LevelLocked%", "LevelStar1%", "LevelStar2%", "LevelStar3%", "LevelNumber$"));
			GameObject levels = Make("LevelSelection01", root.transform);
			LevelSelectionScreen levelSelection = levels.AddComponent<LevelSelectionScreen>();
			levelSelection.m_worldNumber = 1;
			levelSelection.m_levelButtonPrefab = levelButton;
			// This screen is assembled by hand so that its world number and prefab fields are set
			// before its children are added.
			UI(levels, "Title@MENU_LEVEL_SELECTION_TITLE", "BackButton#", "CoinCounterButton#", "CoinCounterValue$");

			GameObject game = Screen<GameScreen>(root.transform, "GameScreen", "PauseButton#", "LightningStormOverlay", "Flash%", "IntroBackground%", "LevelName$",
				"UnlimitedBatteryContainer/UnlimitedBatteryTimerContainer/NumbersLabel$", "UnlimitedBatteryContainer/UnlimitedBatteryTimerContainer/TimeDescriptorLabel$",
				"EnergySource/PowerOn", "EnergySource/TurningOn%", "EnergySource/LightningStormShockwave%",
				"TutorialFrame/Text$", "TutorialFrame/TutorialOKButton#", "TutorialFrame/TutorialArrow", "CriticalEnergyMessage/Text$");
			// Four battery meters, each with its own recharge and discharge children.
			for (int i = 0; i < 4; i++)
			{
				UI(game, "Meter" + i + "/BackgroundNormal%", "Meter" + i + "/BackgroundCritical%", "Meter" + i + "/MarkLow%", "Meter" + i + "/MarkCritical%",
					"Meter" + i + "/FillNormal~", "Meter" + i + "/FillLow~", "Meter" + i + "/FillCritical~", "Meter" + i + "/FillCriticalBlink~",
					"Recharge" + i + "/Background%", "Recharge" + i + "/Needle%", "Discharge" + i + "/Background%");
			}
			foreach (string hud in new[] { "LightningStormButton", "RechargeButton", "HintButton" })
			{
				// Each HUD control keeps its clickable part in a child named Button.
				UI(game, hud + "/CounterDisabled$", hud + "/CounterEnabled$", hud + "/SpriteDisabled%", hud + "/SpritePressed%", hud + "/Button#");
			}

			Screen<PauseScreen>(root.transform, "PauseScreen", "Title@MENU_PAUSE_TITLE", "LevelName$", "CoinCounterValue$", "ResetButton#", "HomeButton#",
				"PlayButton#", "SettingsButton#", "StoreButton#", "CoinCounterButton#");

			Screen<StatsScreen>(root.transform, "StatsScreen", "Title@MENU_STATS_TITLE", "LevelName$", "WorldCompleted/Line1@MENU_STATS_WORLD_COMPLETED_LINE_1",
				"WorldCompleted/Line3$", "CoinsAwardedValue$", "CoinsEarnedValue$", "CoinCounterValue$", "CoinCounterFlash%", "Perfect%", "StatsStar1%",
				"StatsStar2%", "StatsStar3%", "UnusedObjectsValue$", "ReplayButton#", "MainMenuButton#", "NextButton#", "CoinCounterButton#")
				.GetComponent<StatsScreen>().m_starSounds = new[] { new AudioClip(), new AudioClip(), new AudioClip() };

			GameObject store = Screen<StoreScreen>(root.transform, "StoreScreen", "Title@MENU_STORE_TITLE", "CoinCounterValue$", "BackButton#", "UtilitiesButton#",
				"UpgradesButton#", "CoinsButton#", "UpgradesTab/CapacityUpgradeMaxLabel", "UpgradesTab/RechargeUpgradeMaxLabel",
				"UpgradesTab/DischargeUpgradeMaxLabel", "ItemPurchaseConfirmationMessage/ItemImage%", "ItemPurchaseConfirmationMessage/ItemPrice$",
				"ItemPurchaseConfirmationMessage/ItemTitle$", "ItemPurchaseConfirmationMessage/ItemDescription$", "ItemPurchaseConfirmationMessage/PurchaseBuyButton#",
				"ItemPurchaseConfirmationMessage/PurchaseGetMoreCoinsButton#", "ItemPurchaseConfirmationMessage/PurchaseCancelButton#",
				"CoinPurchaseStatusMessage/MessageLabel$", "CoinPurchaseStatusMessage/MessageTitleLabel$", "CoinPurchaseStatusMessage/MessageBackButton#");
			foreach (string item in new[] { "BatteryPack1", "BatteryPack2", "BatteryPack3", "LightningPack1", "LightningPack2", "LightningPack3" })
			{
				// The six utility items each get a button with amount and price labels under
				// UtilitiesTab.
				UI(store, "UtilitiesTab/" + item + "Button#", "UtilitiesTab/" + item + "Button/AmountLabel$", "UtilitiesTab/" + item + "Button/PriceLabel$");
			}
			foreach (string kind in new[] { "Capacity", "Recharge", "Discharge" })
			{
				for (int i = 1; i <= 3; i++)
				{
					string button = "UpgradesTab/" + kind + "Upgrade" + i + "Button";
					// Nine upgrade buttons, levels 1 to 3 for each of the three kinds, and each
					// has four labels.
					UI(store, button + "#", button + "/AmountLabel$", button + "/PriceLabel$", button + "/TitleLabel$");
				}
			}
			foreach (string button in new[] { "CoinsTab/CoinPack1Button", "CoinsTab/CoinPack2Button", "CoinsTab/UnlimitedLayout1Container/UnlimitedBatteryTimelessButton",
				"CoinsTab/UnlimitedLayout2Container/UnlimitedBatteryTimelessButton", "CoinsTab/UnlimitedLayout2Container/UnlimitedBatteryShortTimeButton",
				"CoinsTab/UnlimitedLayout3Container/UnlimitedBatteryShortTimeButton", "CoinsTab/UnlimitedLayout3Container/UnlimitedBatteryMediumTimeButton",
				"CoinsTab/UnlimitedLayout3Container/UnlimitedBatteryLongTimeButton" })
			{
				// Each coins tab button gets the same four labels, including a time descriptor.
				UI(store, button + "#", button + "/AmountLabel$", button + "/PriceLabel$", button + "/TimeDescriptorLabel$");
			}

			Screen<SettingsScreen>(root.transform, "SettingsScreen", "Title@MENU_SETTINGS_TITLE", "CoinCounterValue$", "MusicOnButton#", "MusicOffButton#",
				"EffectsOnButton#", "EffectsOffButton#", "DebugButton#", "BackButton#", "CreditsButton#", "CoinCounterButton#");
			Screen<CreditsScreen>(root.transform, "CreditsScreen", "Title@MENU_CREDITS_TITLE", "VersionLabel$", "BackButton#", "ButtonURL#");
			Screen<DebugScreen>(root.transform, "DebugScreen", "Info$", "BackButton#", "FillButton#", "AddCoinsButton#", "AddLightningStormButton#",
				"AddRechargePackButton#", "UnlockAllButton#", "ToggleUnlimitedTimeless#", "ToggleUnlimitedTimed#", "SubtractUnlimitedBattery#",
				"ResetButton#", "ZooButton#", "ReportButton#", "ExitButton#");
		}

		/// <summary>
		/// A small level: the conductor, dropped between the cursor and the bulb, lights the bulb and
		/// the light detector; the cursor reaches neither alone.
		/// </summary>
		static void Level(bool tutorial)
		{
			// The level id comes from the loaded scene's index, for example "L1" in scene 1.
			Make("Level").AddComponent<Level>().m_id = "L" + Application.loadedLevel;
			BoxCollider floor = Make("Floor", null, FLOOR).AddComponent<BoxCollider>();
			// The floor box spans y from -1 to 0, so its top is the ground plane at y = 0.
			floor.center = new Vector3(0, -0.5f, 0);
			floor.size = new Vector3(40, 1, 40);
			Make("EnergySource").AddComponent<EnergySource>().transform.position = new Vector3(-4, 1, 0);
			// Only the conductor is mobile. At (0, 1, 0), where the session drops it, it is 4
			// units from both the cursor and the bulb and 5 from the detector. The cursor is 8
			// units from the bulb.
			Element<GameElement>("Conductor", GameElementType.CONDUCTOR, new Vector3(0, 1, -8), 5f).m_mobile = true;
			Element<GameElement>("LightBulb", GameElementType.LIGHT_BULB, new Vector3(4, 1, 0), 0f);
			Element<GameElement>("LightDetector", GameElementType.LIGHT_DETECTOR, new Vector3(0, 1, 5), 0f);

			GameObject pan = Make("CameraRig");
			pan.transform.position = new Vector3(0, 40, 0);
			pan.transform.rotation = Quaternion.Euler(90, 0, 0);
			GameObject zoom = Make("Zoom", pan.transform);
			// The MainCamera tag makes this the camera that Camera.main returns for touch raycasts
			// and screen points.
			Make("Main Camera", zoom.transform).AddComponent<Camera>().tag = "MainCamera";
			// The rig's pan transform is 40 units up with a 90-degree pitch, so the camera looks
			// straight down at the level.
			CameraController rig = pan.AddComponent<CameraController>();
			rig.m_panTransform = pan.transform;
			rig.m_zoomTransform = zoom.transform;

			Make("Light").AddComponent<Light>().gameObject.AddComponent<LightController>();
			Make("LightningBoltManager").AddComponent<LightningBoltManager>().m_boltTypes = new[] { new LightningBoltProperties() };
			Make("LightningStormManager").AddComponent<LightningStormManager>();
			GameObject indicator = Make("PlacementIndicator");
			// The placement indicator gets its three renderer children before its component is
			// added.
			foreach (string part in new[] { "Core", "Radius", "Arrow" }) Make(part, indicator.transform).AddComponent<Renderer>();
			indicator.AddComponent<PlacementIndicator>();
			Make("BatteryManager").AddComponent<BatteryManager>();
			Make("InputController").AddComponent<InputController>();
			Make("CriticalEnergyMessage").AddComponent<CriticalEnergyMessage>();

			if (tutorial)
			{
				GameObject message = Make("LightningStormTutorial");
				// The tutorial shows when the level starts, hides on a tap, and awards lightning
				// storms.
				message.AddComponent<TutorialMessage>().m_awardLightningStorms = true;
				message.AddComponent<TutorialFrame>().m_textID = "TUTORIAL_LIGHTNING_STORM";
				Make("ShowTriggers", message.transform).AddComponent<TutorialTriggerLevelStarted>();
				Make("HideTriggers", message.transform).AddComponent<TutorialTriggerTapGesture>();
			}
			// Any extra content runs last, after every standard object exists.
			if (s_levelContent != null) s_levelContent();
		}

		public static T Element<T>(string name, GameElementType type, Vector3 position, float radius) where T : GameElement
		{
			GameObject go = Make(name, null, LOGICAL);
			go.transform.position = position;
			// The element's own collider sits on LOGICAL, which keeps it separate from the VISUAL
			// child collider.
			go.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
			go.AddComponent<Rigidbody>().isKinematic = true;
			GameObject visual = Make("VisualCollider", go.transform);
			// Set after Make, because Make copies the parent's LOGICAL layer onto the child.
			visual.layer = VISUAL;
			visual.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
			T element = go.AddComponent<T>();
			element.m_type = type;
			element.m_radius = radius;
			// Both turn-on and turn-off take 0.2 s on every element built here.
			element.m_turnOnDuration = 0.2f;
			element.m_turnOffDuration = 0.2f;
			return element;
		}
	}
}

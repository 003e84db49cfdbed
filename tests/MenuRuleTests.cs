/*
 * Tests for the rules under the menu, store and battery jobs: screen history and sub-screens, the
 * settings toggles, pause, the debug screen, the battery figures and recharge, and store
 * purchases, both with coins and through billing. The setup callbacks set PlayerPrefs keys to
 * replace the default prices, capacities and rates. The Store helper opens the store with a chosen
 * coin count on a chosen tab.
 */
using System;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The rules the menu, store and battery jobs rest on.
/// </summary>
public class MenuRuleTests
{
	[Fact]
	public void MenuManager_KeepsAHistoryThatBackWalksAndAResetClears()
	{
		Player p = Play.MainMenu();
		MenuManager menu = p.menu;
		// Back with an empty history stays on the main menu, and an unknown screen name is
		// ignored.
		menu.Back();
		Assert.Equal("MainMenu", p.screen.name);
		menu.SetScreen("NoSuchScreen");
		Assert.Equal("MainMenu", p.screen.name);

		menu.SetScreen("SettingsScreen");
		menu.Back();
		Assert.Equal("MainMenu", p.screen.name);
		Assert.True(p.screen.gameObject.activeSelf);
		// Going back shows the previous screen and hides the one that was left.
		Assert.False(menu.GetScreen("SettingsScreen").gameObject.activeSelf);

		// With the third argument true, Back does not leave CreditsScreen.
		menu.SetScreen("CreditsScreen", null, true);
		menu.Back();
		Assert.Equal("CreditsScreen", p.screen.name);

		// A sub-screen registers with its screen and starts hidden, with every anchor under it
		// disabled, or with none.
		GameObject[] subs = { Scenes.Make("Sub1", p.screen.transform), Scenes.Make("Sub2", p.screen.transform) };
		// Both anchors sit under the first sub-screen; the second has no anchors.
		UIAnchor[] anchors = { Scenes.Make("Anchor1", subs[0].transform).AddComponent<UIAnchor>(), Scenes.Make("Anchor2", subs[0].transform).AddComponent<UIAnchor>() };
		foreach (GameObject sub in subs)
		{
			// Each sub-screen gets its components while inactive. When it is activated, it hides
			// itself again.
			sub.SetActive(false);
			sub.AddComponent<UIDraggablePanel>();
			sub.AddComponent<MenuSubScreen>().m_parentScreen = p.screen;
			sub.SetActive(true);
			Assert.False(sub.activeSelf);
		}
		Assert.All(anchors, anchor => Assert.False(anchor.enabled));
		// Showing the parent screen makes every sub-screen active.
		p.screen.Show();
		Assert.All(subs, sub => Assert.True(sub.activeSelf));
	}

	[Fact]
	public void Settings_MusicOffMutesTheMusicNowAndIsSavedOnLeaving()
	{
		Player p = Play.MainMenu();
		p.Click("SettingsButton");
		// Music off mutes the music source at once and swaps in the off button.
		p.Click("MusicOnButton");
		Assert.Equal(0.0f, Play.Get<MusicManager>("MusicManager").audio.volume);
		Assert.True(p.Find("MusicOffButton").activeSelf);
		p.Click("EffectsOnButton");
		Assert.Equal(0.0f, SoundManager.Instance.effectsVolume);
		p.Click("BackButton");

		// Both volumes were saved on leaving Settings.
		Play.ForgetProfile();
		Assert.Equal(0.0f, Profile.Instance.settings.musicVolume);
		Assert.Equal(0.0f, Profile.Instance.settings.effectsVolume);
	}

	[Fact]
	public void Pause_StopsTimeAndResumesRestartsOrGoesHome()
	{
		Player p = Play.Level(1);
		p.Click("PauseButton");
		Assert.Equal("PauseScreen", p.screen.name);
		// Pausing sets timeScale to 0, and resuming restores it to 1.
		Assert.Equal(0.0f, Time.timeScale);
		Assert.Equal("Level 1-1", p.Label("LevelName"));
		p.Click("PlayButton");
		Assert.Equal("GameScreen", p.screen.name);
		Assert.Equal(1.0f, Time.timeScale);

		// Events are cleared so that "started" below can come only from the reset.
		Play.events.Clear();
		p.Key(KeyCode.Escape);
		Assert.Equal("PauseScreen", p.screen.name);
		p.Click("ResetButton");
		p.Until(() => Play.events.Contains("started") && p.Find("PauseButton").activeInHierarchy);
		// The reset reloads the same scene, index 1.
		Assert.Equal(1, Application.loadedLevel);

		p.Click("PauseButton");
		p.Click("HomeButton");
		// Home leads to the level selection, and Back there stays put.
		Assert.Equal("LevelSelection01", p.screen.name);
		p.menu.Back();
		Assert.Equal("LevelSelection01", p.screen.name);
	}

	[Fact]
	public void DebugScreen_ChangesTheProfileAndTheBattery()
	{
		// The first level begins hidden, so the Unlock All result below is visible.
		Player p = Play.MainMenu(profile => profile.levels.GetLevel(0).state = ProfileLevel.State.HIDDEN);
		p.menu.SetScreen("DebugScreen");
		Assert.StartsWith("v. 1.3.37", p.Label("Info"));
		p.Click("AddCoinsButton");
		p.Click("AddLightningStormButton");
		p.Click("AddRechargePackButton");
		p.Click("UnlockAllButton");
		p.Click("ToggleUnlimitedTimed");
		// The expiry is read after the timed unlimited battery is switched on; the subtract button
		// then moves it back by exactly one hour.
		DateTime expires = Profile.Instance.batteries.timeUnlimitedBatteryExpires;
		p.Click("SubtractUnlimitedBattery");

		// One click each gives 600 coins, 1 storm and 1 pack.
		Assert.Equal(600, Profile.Instance.player.coins);
		Assert.Equal(1, Profile.Instance.lightningStorms.count);
		Assert.Equal(1, Profile.Instance.batteries.rechargePacks);
		Assert.Equal(ProfileLevel.State.UNLOCKED, Profile.Instance.levels.GetLevel(0).state);
		Assert.Equal(ProfileLevel.State.UNLOCKED, Profile.Instance.levels.GetLevel(1).state);
		Assert.Equal(BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_TIME_RESTRICTED, Profile.Instance.batteries.unlimitedBatteryState);
		Assert.Equal(TimeSpan.FromHours(1), expires - Profile.Instance.batteries.timeUnlimitedBatteryExpires);
		// The timeless toggle, pressed while timed mode is on, turns the unlimited battery off.
		p.Click("ToggleUnlimitedTimeless");
		Assert.Equal(BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_OFF, Profile.Instance.batteries.unlimitedBatteryState);

		p.Click("ZooButton");
		p.Until(() => Application.loadedLevelName == "Zoo");
		Assert.Equal("GameScreen", p.screen.name);
	}

	[Fact]
	public void Battery_TablesFollowTheSavedFiguresAndRechargeOverWallClockTime()
	{
		Player p = Play.MainMenu(profile =>
		{
			PlayerPrefs.SetFloat("CAPACITY_BASE", 200f);
			PlayerPrefs.SetFloat("CAPACITY_UPGRADE_1_PERCENT", 50f);
			profile.batteries.charge = 10f;
			// A charge of 10 saved six minutes ago recharges to about 70 on start, roughly 10 per
			// minute: (70 - 10) / 6.
			profile.batteries.lastUpdate = DateTime.Now.AddMinutes(-6);
		});
		BatteryManager battery = Play.Get<BatteryManager>("BatteryManager");
		Assert.Equal(200f, battery.capacity);
		Assert.InRange(battery.charge, 70f, 71f);
		Profile.Instance.batteries.capacityUpgrade = 1;
		EventManager.RaiseOnUpgradeItemPurchased(StoreScreen.StoreItem.CAPACITY_UPGRADE_1, "CapacityUpgrade1", "600");
		// A 50% upgrade on the 200 base gives 300, and the purchase fills the charge to the new
		// capacity.
		Assert.Equal(300f, battery.capacity);
		Assert.Equal(300f, battery.charge);

		// Without the saved figures, InitBatteryManager falls back to the built-in ones. Upgrade 1
		// then gives capacity 120 and a discharge rate of 2.997.
		PlayerPrefs.DeleteAll();
		Profile.Instance.batteries.dischargeUpgrade = 1;
		battery.InitBatteryManager();
		Assert.Equal(120f, battery.capacity);
		Assert.Equal(2.997f, battery.dischargeRate, 3);
	}

	[Fact]
	public void Battery_PacksRefillAndUnlimitedBatteryExpires()
	{
		Player p = Play.MainMenu(profile =>
		{
			PlayerPrefs.SetFloat("RECHARGE_RATE_BASE", 0f);
			profile.batteries.charge = 30f;
			profile.batteries.rechargePacks = 2;
		});
		BatteryManager battery = Play.Get<BatteryManager>("BatteryManager");
		// Each frame tries a pack until the "pack" event appears; the charge goes from 30 to 100
		// and the packs from 2 to 1.
		p.Until(() => { battery.UseRechargePack(); return Play.events.Contains("pack"); });
		Assert.Equal(100f, battery.charge);
		Assert.Equal(1, Profile.Instance.batteries.rechargePacks);
		// A second call right after leaves the pack count at 1.
		battery.UseRechargePack();
		Assert.Equal(1, Profile.Instance.batteries.rechargePacks);

		battery.setUnlimitedBatteryOn(false, 1);
		// These arguments give more than 23 hours of unlimited battery.
		Assert.True(battery.GetTimeLeftForUnlimittedBattery() > TimeSpan.FromHours(23));
		Profile.Instance.batteries.timeUnlimitedBatteryExpires = DateTime.Now.AddSeconds(-1);
		// With the expiry one second in the past, the next frame switches the unlimited battery
		// off.
		p.Frame();
		Assert.Equal(BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_OFF, battery.UnlimitedBatteryCurrentState);
	}

	/// <summary>
	/// Opens the store from the main menu with the given coins and clicks a tab; the extra frame
	/// comes before the tab click.
	/// </summary>
	static Player Store(int coins, string tab)
	{
		Player p = Play.MainMenu(profile => profile.player.coins = coins);
		p.Click("CoinCounterButton");
		p.Frame();
		p.Click(tab);
		return p;
	}

	[Fact]
	public void Store_UpgradeTakesCoinsRefillsTheBatteryAndShowsTheNextLevel()
	{
		Player p = Store(1000, "UpgradesButton");
		Assert.Equal("Capacity +20%", p.Label("CapacityUpgrade1Button/TitleLabel"));
		// Only the next upgrade level is offered.
		Assert.False(p.Find("CapacityUpgrade2Button").activeSelf);
		p.Click("CapacityUpgrade1Button");
		Assert.Equal("The battery holds 20% more charge.", p.Label("ItemDescription"));
		p.Click("PurchaseBuyButton");

		BatteryManager battery = Play.Get<BatteryManager>("BatteryManager");
		// The upgrade costs 600 of the 1000 coins, raises capacity to 120, and refills the charge
		// to match.
		Assert.Equal(400, Profile.Instance.player.coins);
		Assert.Equal(120f, battery.capacity);
		Assert.Equal(120f, battery.charge);
		// After buying, the button moves on to the second upgrade.
		Assert.True(p.Find("CapacityUpgrade2Button").activeSelf);
		Assert.False(p.Find("CapacityUpgrade1Button").activeSelf);
		Play.ForgetProfile();
		Assert.Equal(1, Profile.Instance.batteries.capacityUpgrade);
	}

	[Fact]
	public void Store_PricesComeFromTheSavedFiguresAndTooFewCoinsLeadToTheCoinsTab()
	{
		Player p = Play.MainMenu(profile =>
		{
			profile.player.coins = 2500;
			PlayerPrefs.SetInt("LIGHTNING_STORM_PACK_1_PRICE", 2400);
			PlayerPrefs.SetInt("LIGHTNING_STORM_PACK_1_AMOUNT", 4);
		});
		p.Click("CoinCounterButton");
		p.Frame();
		p.Click("UtilitiesButton");
		// The saved price is shown with a thousands separator and the saved amount with an "x";
		// 2500 - 2400 leaves 100 coins.
		Assert.Equal("2,400", p.Label("LightningPack1Button/PriceLabel"));
		Assert.Equal("x4", p.Label("LightningPack1Button/AmountLabel"));
		p.Click("LightningPack1Button");
		p.Click("PurchaseBuyButton");
		Assert.Equal(4, Profile.Instance.lightningStorms.count);
		Assert.Equal(100, Profile.Instance.player.coins);

		p.Click("BatteryPack1Button");
		// 100 coins cannot pay for the 900-coin battery pack, so the buy button is hidden and the
		// get-more-coins button leads to the coins tab.
		Assert.False(p.Find("PurchaseBuyButton").activeSelf);
		p.Click("PurchaseGetMoreCoinsButton");
		Assert.True(p.Find("CoinsTab").activeSelf);
		Assert.False(p.Find("UtilitiesTab").activeSelf);
	}

	[Fact]
	public void Store_CoinPacksGoThroughBilling()
	{
		// With billing unsupported, the store shows "No connection" and "?" prices, and the
		// message's back button goes to the utilities tab.
		Player p = Play.MainMenu(profile => GoogleIAB.billingSupported = false);
		p.Click("CoinCounterButton");
		p.Frame();
		Assert.Equal("No connection", p.Label("MessageTitleLabel"));
		Assert.Equal("?", p.Label("CoinPack1Button/PriceLabel"));
		p.Click("MessageBackButton");
		Assert.True(p.Find("UtilitiesTab").activeSelf);

		GoogleIAB.billingSupported = true;
		GoogleIAB.AddProduct(new GoogleSkuInfo { productId = "coinspack1", title = "Coins", description = "Get 1000 coins", price = "0.99$" });
		p.Click("BackButton");
		p.Click("CoinCounterButton");
		p.Frame();
		// The product's "0.99$" price is shown as "0.99".
		Assert.Equal("0.99", p.Label("CoinPack1Button/PriceLabel"));
		// The coin counter button is not present while the store is open.
		Assert.Null(p.Find("CoinCounterButton"));
		// With no purchase answer set, buying fails and no coins are added.
		p.Click("CoinPack1Button");
		p.Frame();
		Assert.Equal("Transaction failed", p.Label("MessageTitleLabel"));
		Assert.Equal(0, Profile.Instance.player.coins);

		p.Click("MessageBackButton");
		// After a Paid answer for this pack, buying adds its 1000 coins, turns off ads and logs a
		// coins-purchased event.
		GoogleIAB.SetPurchaseAnswer("CoinsPack1", GoogleIAB.PurchaseAnswer.Paid);
		p.Click("CoinPack1Button");
		p.Frame();
		Assert.Equal(1000, Profile.Instance.player.coins);
		Assert.False(Profile.Instance.player.showAds);
		Assert.Contains(FlurryAndroid.events, e => e.name == "Coins purchased");
	}
}

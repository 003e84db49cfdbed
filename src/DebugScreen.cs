/*
 * A debug menu screen that shows build and scene details and offers buttons that edit the saved
 * profile, the battery state and level locks. It can also reset the profile, jump to the last
 * scene, send a report or quit. Its edits are written out with Profile.Instance.Save on leaving by
 * Escape or BackButton, and also at once after a reset or an hour subtraction. Each press first
 * raises the shared button event through the base OnClick.
 */
using System;
using UnityEngine;

public class DebugScreen : MenuScreen {
	public override void Update () {
		if (Input.GetKeyDown(KeyCode.Escape)) {
		    // Saving before going back persists any profile edits made while this screen was open.
		    Profile.Instance.Save();
		    m_menuManager.Back();
		}
	}

	public override void Show (string param = null) {
		base.Show(param);
		
		string platform = Application.platform.ToString();
		Level level = FindObjectOfType(typeof(Level)) as Level;
		UILabel infoLabel = Utils.FindGameObject(transform, "Info", false).GetComponent<UILabel>();
		// Example output: "v. <VERSION> :: <scene name> (<level id>) :: <platform>", with "-" in
		// place of the id when no Level object is in the scene.
		infoLabel.text = string.Format("v. {0} :: {1} ({2}) :: {3}", Game.VERSION, Application.loadedLevelName, level ? level.id : "-", platform);
	}

	public override void OnClick(GameObject button) {
		base.OnClick(button);
		// Buttons are matched by substring and tested in this order, so a name containing several
		// keys only runs the first matching branch.
		if (button.name.Contains("BackButton"))	{
            Profile.Instance.Save();
			m_menuManager.Back();
		}
		else if (button.name.Contains("FillButton")) {
			BatteryManager batteryManager = FindObjectOfType(typeof(BatteryManager)) as BatteryManager;
			// Without a BatteryManager in the scene the press does nothing.
			if (batteryManager) {
				batteryManager.FillBattery();
			}
		}
		else if (button.name.Contains("AddCoinsButton")) {
		    // Both the balance and the purchased total grow by 600; nothing is saved until the
		    // screen is left.
		    Profile.Instance.player.coins += 600;
		    Profile.Instance.player.totalCoinsPurchased += 600;
		}
		else if (button.name.Contains("AddLightningStormButton")) {
		    Profile.Instance.lightningStorms.count += 1;
		}
		else if (button.name.Contains("AddRechargePackButton")) {
		    Profile.Instance.batteries.rechargePacks += 1;
		}
		else if (button.name.Contains("UnlockAllButton")) {
			// HIDDEN and LOCKED levels become UNLOCKED; levels in other states are left as they are.
			for (var i = 0; i < Profile.Instance.levels.GetLevelNum(); i++) {
				if (Profile.Instance.levels.GetLevel(i).state == ProfileLevel.State.HIDDEN || Profile.Instance.levels.GetLevel(i).state == ProfileLevel.State.LOCKED)
		            Profile.Instance.levels.GetLevel(i).state = ProfileLevel.State.UNLOCKED;
			}
		}
		else if (button.name.Contains("ToggleUnlimitedTimeless")) {
			BatteryManager batteryManager = FindObjectOfType(typeof(BatteryManager)) as BatteryManager;
			if (batteryManager) {
			    // Any state other than OFF counts as on, so either toggle button switches off
			    // whichever unlimited mode is active.
			    if (Profile.Instance.batteries.unlimitedBatteryState != BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_OFF) {
			        batteryManager.SetUnlimitedBatteryOff();
			    }
			    else {
			        batteryManager.setUnlimitedBatteryOn(true, 0);
			    }
			}
		}
		else if (button.name.Contains("ToggleUnlimitedTimed")) {
			BatteryManager batteryManager = FindObjectOfType(typeof(BatteryManager)) as BatteryManager;
			if (batteryManager) {
			    if (Profile.Instance.batteries.unlimitedBatteryState != BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_OFF) {
			        batteryManager.SetUnlimitedBatteryOff();
			    }
			    else {
			        batteryManager.setUnlimitedBatteryOn(false, 2);
			    }
			}
		}
		else if (button.name.Contains("SubtractUnlimitedBattery")) {
		    // Only a time-restricted unlimited battery is shortened, by one hour per press, and
		    // the change is saved immediately.
		    if (Profile.Instance.batteries.unlimitedBatteryState == BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_TIME_RESTRICTED) {
		        Profile.Instance.batteries.timeUnlimitedBatteryExpires -= TimeSpan.FromHours(1.0);
                Profile.Instance.Save();
		    }
		}
		else if (button.name.Contains("ResetButton")) {
		    // Saving right after the reset makes the reset profile the stored one.
		    Profile.Instance.Reset();
            Profile.Instance.Save();
		}
		else if (button.name.Contains("ZooButton")) {
			Game game = FindObjectOfType(typeof(Game)) as Game;
			if (game) {
				m_menuManager.SetScreen("GameScreen");
				// The last scene in the build list is loaded and time is resumed at normal speed,
				// after the menu has switched to GameScreen.
				game.LoadLevel(Application.levelCount-1);
				Time.timeScale = 1;
			}
			// The resumed event is raised even when no Game object was found.
			EventManager.RaiseOnGameResumed();
		}
		else if (button.name.Contains("ReportButton")) {
			Game game = FindObjectOfType(typeof(Game)) as Game;
			if (game) {
				game.SendDebugReport();
			}
		}
		else if (button.name.Contains("ExitButton")) {
			Application.Quit();
		}
	}
}

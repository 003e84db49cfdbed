/*
 * Pause menu shown over a running level: it displays the coin count and the current level's name.
 * Its buttons resume, restart, leave to the level selection of the current world, or open settings
 * or the store. Show caches the Game instance that the reset button later uses.
 */
using UnityEngine;

public class PauseScreen : MenuScreen
{
	// vars
	private Game m_game;
	
	public override void Update()
	{
        // go back to level selection
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            WorldManager worldManager = FindObjectOfType(typeof(WorldManager)) as WorldManager;
            // The target screen name comes from the world index of the loaded level, floored at 1
            // and padded to two digits: world 3 gives "LevelSelection03", and 0 gives
            // "LevelSelection01".
            m_menuManager.SetScreen("LevelSelection" + Mathf.Max(1, worldManager.GetWorldIndexForLevel(Application.loadedLevel)).ToString("00"), string.Empty, true);
        }	
	}

	/// <summary>
	/// Show the specified param.
	/// </summary>
	/// <param name='param'>
	/// Param.
	/// </param>
	public override void Show(string param = null)
	{
		base.Show (param);
		
        // find game instance if needed
        if (m_game == null)
        {
            m_game = FindObjectOfType(typeof(Game)) as Game;
		}

		WorldManager worldManager = FindObjectOfType(typeof(WorldManager)) as WorldManager;
		SetLabelText ("CoinCounterValue", string.Format("{0:n0}", Profile.Instance.player.coins));
        SetLabelText ("LevelName", worldManager.GetFormattedLevelName(Application.loadedLevel, StringManager.Instance.GetString("MENU_PAUSE_LEVEL_PREFIX")));
	}

	public override void OnClick (GameObject button)
	{
		base.OnClick (button);
		
        // decode pressed button
		if (button.name == "ResetButton")
		{
            EventManager.RaiseOnLevelReset(null);
			m_menuManager.SetScreen("GameScreen");
            // Restarts by reloading the scene index that is loaded now; the time scale is set back
            // to 1 before the resumed event is raised.
            m_game.LoadLevel(Application.loadedLevel);
			Time.timeScale = 1.0f;
			EventManager.RaiseOnGameResumed();
		}
		else if (button.name == "HomeButton")
		{
            EventManager.RaiseOnLevelAborted(null);
            WorldManager worldManager = FindObjectOfType(typeof(WorldManager)) as WorldManager;
            m_menuManager.SetScreen("LevelSelection" + Mathf.Max(1, worldManager.GetWorldIndexForLevel(Application.loadedLevel)).ToString("00"), string.Empty, true);
        }
        else if (button.name == "PlayButton")
		{
			// The time scale goes back to 1 before switching screens, so the game runs again.
			Time.timeScale = 1.0f;
			m_menuManager.SetScreen("GameScreen");
			EventManager.RaiseOnGameResumed();
		}
        else if (button.name == "SettingsButton")
        {
            m_menuManager.SetScreen("SettingsScreen");
        }
		else if(button.name == "StoreButton")
		{
			m_menuManager.SetScreen("StoreScreen", "COINS");
			EventManager.RaiseOnStoreOpened(gameObject.name);
		}
		else if(button.name == "CoinCounterButton")
		{
			m_menuManager.SetScreen("StoreScreen", "COINS");
			EventManager.RaiseOnStoreOpened(gameObject.name);
		}
	}
}

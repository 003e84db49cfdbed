/*
 * Settings menu that toggles music and sound effects between full volume and mute. Each change is
 * written both to the profile settings and to SoundManager, so it takes effect at once.
 * m_settingsChanged is cleared on Show, set by any toggle, and checked on Hide, so the profile is
 * saved only when something changed. Each sound has an On and an Off button, and UpdateButtons
 * keeps exactly one of each pair visible based on the profile's volumes.
 */
using UnityEngine;

public class SettingsScreen : MenuScreen
{
    // GameObjects
    private GameObject m_musicOnButton;
    private GameObject m_musicOffButton;
    private GameObject m_effectsOnButton;
    private GameObject m_effectsOffButton;
    private GameObject m_debugButton;
    /// <summary>
    /// True once any volume has been toggled since the last Show.
    /// </summary>
    private bool m_settingsChanged;
	
	// Awake is called when the script is being loaded
    public override void Awake()
    {
        m_musicOnButton = Utils.FindTransform(transform, "MusicOnButton", true).gameObject;
        m_musicOffButton = Utils.FindTransform(transform, "MusicOffButton", true).gameObject;
        m_effectsOnButton = Utils.FindTransform(transform, "EffectsOnButton", true).gameObject;
        m_effectsOffButton = Utils.FindTransform(transform, "EffectsOffButton", true).gameObject;
        m_debugButton = Utils.FindTransform(transform, "DebugButton", true).gameObject;

        base.Awake();
    }

    /// <summary>
    /// Updates when input gets pressed.
    /// </summary>
    public override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape returns to the previous screen, the same as the back button.
            m_menuManager.Back();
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
        base.Show(param);
		SetLabelText ("CoinCounterValue", string.Format("{0:n0}", Profile.Instance.player.coins));
        
        // Shown only while Game.DEBUG is true; OnClick checks the same flag, so the debug screen
        // opens only when it is set.
        NGUITools.SetActive(m_debugButton, Game.DEBUG);
        m_settingsChanged = false;
        UpdateButtons();
    }

    /// <summary>
    /// Called when screen gets hidden.
    /// </summary>
    public override void Hide()
    {
        if (m_settingsChanged)
        {
            // Saving happens at most once per visit, not once per click.
            Profile.Instance.Save();
        }
        base.Hide();
    }

	/// <summary>
	/// Raises the click event for given button game object.
	/// </summary>
	/// <param name='button'>
	/// Button.
	/// </param>
	public override void OnClick (GameObject button)
	{
        base.OnClick(button);

        // decode pressed button
		if (button.name == "BackButton")
		{
			m_menuManager.Back();
		}
		else if (button.name == "CreditsButton")
		{
			m_menuManager.SetScreen("CreditsScreen");
		}
        else if (button.name == "MusicOnButton")
        {
            // The On button is the one visible while music plays, so clicking it mutes; these
            // handlers only ever set a volume of exactly 0 or 1.
            Profile.Instance.settings.musicVolume = 0.0f;
            SoundManager.Instance.musicVolume = 0.0f;

            // Re-reads the profile that was just changed, so the Off button now shows in place of
            // On.
            UpdateButtons();
            m_settingsChanged = true;
        }
        else if (button.name == "MusicOffButton")
        {
            Profile.Instance.settings.musicVolume = 1.0f;
            SoundManager.Instance.musicVolume = 1.0f;

            UpdateButtons();
            m_settingsChanged = true;
        }
        else if (button.name == "EffectsOnButton")
        {
            Profile.Instance.settings.effectsVolume = 0.0f;
            SoundManager.Instance.effectsVolume = 0.0f;

            UpdateButtons();
            m_settingsChanged = true;
        }
        else if (button.name == "EffectsOffButton")
        {
            Profile.Instance.settings.effectsVolume = 1.0f;
            SoundManager.Instance.effectsVolume = 1.0f;

            UpdateButtons();
            m_settingsChanged = true;
        }
        else if (button.name == "DebugButton" && Game.DEBUG)
        {
            m_menuManager.SetScreen("DebugScreen");
        }
        else if(button.name == "CoinCounterButton")
		{
			m_menuManager.SetScreen("StoreScreen", "COINS");
			EventManager.RaiseOnStoreOpened(gameObject.name);
		}

	}

	/// <summary>
	/// Updates the buttons.
	/// </summary>
	private void UpdateButtons()
	{
        // get current setings
        ProfileSettings settings = Profile.Instance.settings;

        // music
        NGUITools.SetActive(m_musicOnButton, settings.musicVolume != 0.0f);
        // Any nonzero volume counts as on, so a volume of 0.5 shows the On button, and clicking it
        // would mute.
        NGUITools.SetActive(m_musicOffButton, settings.musicVolume == 0.0f);

        // effects
        NGUITools.SetActive(m_effectsOnButton, settings.effectsVolume != 0.0f);
        NGUITools.SetActive(m_effectsOffButton, settings.effectsVolume == 0.0f);

        // refresh screen panel
		m_panel.Refresh();
	}
}

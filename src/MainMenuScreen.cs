using UnityEngine;

public class MainMenuScreen : MenuScreen
{
	/// <summary>
	/// Updates when input gets pressed.
	/// </summary>
	public override void Update()
	{
		// Escape quits the application from the title menu.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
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
		
		SetLabelText ("CoinCounterValue", string.Format("{0:n0}", Profile.Instance.player.coins));
		
        // resume music
		MusicManager musicManager = FindObjectOfType(typeof(MusicManager)) as MusicManager;
        if (musicManager)
        {
			musicManager.Play(MusicManager.Track.MENU);
        }
    }

	/// <summary>
	/// Raises the click event for given button game object.
	/// </summary>
	/// <param name='button'>
	/// Button.
	/// </param>
	public override void OnClick (GameObject button)
	{
		base.OnClick (button);

		// Dispatches on the clicked object's name, so scene button names must match these strings
		// exactly.
		if(button.name == "PlayButton")
		{
			m_menuManager.SetScreen("WorldSelectionScreen");
		}
		else if(button.name == "SettingsButton")
		{
			m_menuManager.SetScreen("SettingsScreen");
		}
		else if(button.name == "AchievementsButton")
		{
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

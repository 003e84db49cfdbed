using UnityEngine;

/// <summary>
/// Lists the worlds; a world's button, named by the world's index, opens that world's level
/// selection.
/// </summary>
public class WorldSelectionScreen : MenuScreen
{
	/// <summary>
	/// Updates when input gets pressed.
	/// </summary>
	public override void Update()
	{
		// go back to the main menu
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			m_menuManager.SetScreen("MainMenu");
		}
	}

	/// <summary>
	/// Show the specified param.
	/// </summary>
	public override void Show(string param = null)
	{
		base.Show(param);

		SetLabelText("CoinCounterValue", string.Format("{0:n0}", Profile.Instance.player.coins));
	}

	/// <summary>
	/// Raises the click event for given button game object.
	/// </summary>
	public override void OnClick(GameObject button)
	{
		base.OnClick(button);

		int worldIndex;
		if(button.name == "BackButton")
		{
			m_menuManager.SetScreen("MainMenu");
		}
		else if(button.name == "CoinCounterButton")
		{
			m_menuManager.SetScreen("StoreScreen", "COINS");
			EventManager.RaiseOnStoreOpened(gameObject.name);
		}
		else if(int.TryParse(button.name, out worldIndex))
		{
			m_menuManager.SetScreen(string.Format("LevelSelection{0:00}", worldIndex));
		}
	}
}

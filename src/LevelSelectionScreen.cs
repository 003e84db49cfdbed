/*
 * Builds one button per level of the world numbered m_worldNumber when the screen wakes. On each
 * Show it refreshes each button's lock and star state from the player profile, starts menu music
 * and shows the coin count. Each button's GameObject is named with its level number, and OnClick
 * reads that name back from the clicked child's parent to load the level. The naming in Awake and
 * the parsing in OnClick must therefore stay in step.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelSelectionScreen : MenuScreen 
{
	/// <summary>
	/// Parts of one spawned level button, kept so UpdateButtons can toggle them without searching
	/// the hierarchy again; index is one less than the level number used as the button's name.
	/// </summary>
	private struct LevelSelectionScreenButtonData
	{
		public int index;
		public GameObject openButton;
		public GameObject lockedButton;
		public GameObject star1;
		public GameObject star2;
		public GameObject star3;
		public UILabel name;
	}
	
    public GameObject m_levelButtonPrefab;
    public int m_worldNumber;

	// const
    private const float LEVEL_BUTTON_X0 = -380.0f;
    private const float LEVEL_BUTTON_Y0 = 135.0f;
    private const float LEVEL_BUTTON_DX = 155.0f;
    private const float LEVEL_BUTTON_DY = -200.0f;
    /// <summary>
    /// Buttons fill rows of six from the top left: entry i of the world goes to column i % 6 and
    /// row i / 6.
    /// </summary>
    private const int LEVEL_BUTTONS_PER_ROW = 6;

	// vars
    private List<LevelSelectionScreenButtonData> m_buttonsData;
    private Game m_game;
    private MusicManager m_musicManager;
 
	/// <summary>
	/// Called when awake.
	/// </summary>
	public override void Awake()
	{
		WorldManager worldManager = FindObjectOfType(typeof(WorldManager)) as WorldManager;

        // create levels buttons for given world
        WorldData world = worldManager.GetWorld(m_worldNumber);

        // create all level buttons
        LevelSelectionScreenButtonData levelButtonData;
        m_buttonsData = new List<LevelSelectionScreenButtonData>();
        int levelCount = world.lastLevel - world.firstLevel + 1;
        for(int i = 0; i < levelCount; i++)
        {
            // A level whose scene index would fall past the scenes in the build gets no button.
            if ((world.firstLevel + i - 1) >= Application.levelCount)
            {
                continue;
            }

            // create button
            GameObject levelButton = NGUITools.AddChild(gameObject, m_levelButtonPrefab);
            // For example i = 7 lands in column 1, row 1: x = -380 + 155 = -225 and y = 135 - 200
            // = -65.
            levelButton.transform.localPosition = new Vector3(LEVEL_BUTTON_X0 + LEVEL_BUTTON_DX*(i%LEVEL_BUTTONS_PER_ROW), LEVEL_BUTTON_Y0 + LEVEL_BUTTON_DY*(i/LEVEL_BUTTONS_PER_ROW), -1);
            // OnClick parses this name to choose the level to load, so it must stay a plain
            // integer.
            levelButton.name = (world.firstLevel + i).ToString();

            // fill button data
            levelButtonData = new LevelSelectionScreenButtonData();
            levelButtonData.index = world.firstLevel + i - 1;

            levelButtonData.openButton = Utils.FindGameObject(levelButton.transform, "LevelOpenButton", false);
            levelButtonData.lockedButton = Utils.FindGameObject(levelButton.transform, "LevelLocked", false);
            levelButtonData.star1 = Utils.FindGameObject(levelButton.transform, "LevelStar1", false);
            levelButtonData.star2 = Utils.FindGameObject(levelButton.transform, "LevelStar2", false);
            levelButtonData.star3 = Utils.FindGameObject(levelButton.transform, "LevelStar3", false);
			levelButtonData.name = Utils.FindGameObject(levelButton.transform, "LevelNumber", false).GetComponent<UILabel>();
			// The label shows the position within the world, starting at 1, not the global level
			// number.
			levelButtonData.name.text = (i + 1).ToString();

            m_buttonsData.Add(levelButtonData);
        }
		
		base.Awake();
	}
	
	/// <summary>
	/// Updates when input gets pressed.
	/// </summary>
	public override void Update()
	{
        // go back to world selection
        if(Input.GetKeyDown(KeyCode.Escape))
        {
			m_menuManager.SetScreen("WorldSelectionScreen"); 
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

        // find game instance if needed
        if (m_game == null)
        {
            // Cached on the first Show; the level-button branch of OnClick uses it, so Show must
            // have run before a level is clicked.
            m_game = FindObjectOfType(typeof(Game)) as Game;
        }

        // resume music
        m_musicManager = FindObjectOfType(typeof(MusicManager)) as MusicManager;
        if (m_musicManager)
        {
            m_musicManager.Play(MusicManager.Track.MENU);
        }
		
		// update buttons according to state information
        UpdateButtons();
		// The n0 format adds group separators and no decimals, so 12345 coins shows as 12,345 in
		// an English culture.
		SetLabelText ("CoinCounterValue", string.Format("{0:n0}", Profile.Instance.player.coins));
	}
	
	/// <summary>
	/// Hide this instance.
	/// </summary>
	public override void Hide()
	{
		base.Hide ();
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
			m_menuManager.SetScreen("WorldSelectionScreen");
		}
		else if(button.name == "CoinCounterButton")
		{
			m_menuManager.SetScreen("StoreScreen", "COINS");
			EventManager.RaiseOnStoreOpened(gameObject.name);
		}
		else
		{
			m_menuManager.SetScreen("GameScreen");
            // Any button not matched above is treated as a level button: its parent is the spawned
            // button named with the level number in Awake, and a non-numeric parent name would
            // make int.Parse throw.
            m_game.LoadLevel(int.Parse(button.transform.parent.name));
            Time.timeScale = 1.0f;
		}
	}

	/// <summary>
	/// Updates the buttons.
	/// </summary>
	private void UpdateButtons()
	{
        foreach (LevelSelectionScreenButtonData levelData in m_buttonsData)
        {
            // show/hide levels lock and related information
            ProfileLevel level = Profile.Instance.levels.GetLevel(levelData.index);
            NGUITools.SetActive(levelData.lockedButton, level.state == ProfileLevel.State.LOCKED);
            NGUITools.SetActive(levelData.openButton, level.state != ProfileLevel.State.LOCKED);
            NGUITools.SetActive(levelData.name.gameObject, level.state != ProfileLevel.State.LOCKED);
			
            // show/hide stars
            NGUITools.SetActive(levelData.star1, (level.lightDetectorsActivated >= 1));
            NGUITools.SetActive(levelData.star2, (level.lightDetectorsActivated >= 2));
            NGUITools.SetActive(levelData.star3, (level.lightDetectorsActivated >= 3));
        }
	
		m_panel.Refresh();
	}

}

using UnityEngine;

public class ScreenSplash : MonoBehaviour
{


    public Texture2D[]  m_images;
    public Texture2D    m_blankBackground;

    private enum State
    {
        LOGO,
        STORY,
        ENDED
    }

    // State vars
    State   m_state;
    float   m_timer;

    float   m_lastUpdate;           // Time in seconds at last update
    float   m_dt;                   // delta time


    // Loading        
    AsyncOperation  m_asyncMenuState;

    // States time duration
    static float[] DISPLAY_DURATIONS = { 6 };
    float           m_displayDuration;

    FileManager m_fileManager;

    //==============================================================================

    /// <summary>
    /// Awake function.
    /// </summary>
	void Awake()
    {
        m_fileManager = FindObjectOfType(typeof(FileManager)) as FileManager;
    }

    void Start()
    {
        SetState(State.LOGO);
    }

    //==============================================================================
    // Events
    //==============================================================================

    void OnEnable()
    {
		EventManager.OnFileManagerReady += OnFileManagerReady;
    }

    void OnDisable()
    {
		EventManager.OnFileManagerReady -= OnFileManagerReady;
	}
	
    void OnFileManagerReady(bool online, float transferTime, float filesLoadingTime, string transferError)
    {
		#if UNITY_EDITOR
		Debug.Log("[ScreenSplash][OnFileManagerReady]["+online+"]["+transferTime+"]["+filesLoadingTime+"]["+transferError+"]");
		#endif
		
		m_asyncMenuState = Application.LoadLevelAdditiveAsync("Main");
    }

    //==============================================================================

    /// <summary>
    /// Update is called once per frame.
    /// </summary>
    void Update()
    {
        m_dt = Time.realtimeSinceStartup - m_lastUpdate;
        m_lastUpdate = Time.realtimeSinceStartup;

        m_timer += m_dt;
        m_displayDuration += m_dt;

        switch (m_state)
        {
            case State.LOGO:
                if (m_displayDuration >= DISPLAY_DURATIONS[0] &&
            		m_fileManager.IsReady())
                {
                    if (!m_asyncMenuState.isDone)
                    {
                        return;
                    }
                    
                    SetState(State.ENDED);
                    return;
                }
                break;
        }
    }

    void SetState(State state)
    {
        m_state = state;
        m_timer = 0;
        m_lastUpdate = Time.realtimeSinceStartup;

        switch (state)
        {
            case State.LOGO:
                m_displayDuration = 0;
                break;

            case State.STORY:
                break;

            case State.ENDED:
                DestroyImmediate(gameObject);
                break;
        }
    }

    void OnGUI()
    {
        float imageHeight = Screen.height;
        float imageWidth = m_images[0].width * (imageHeight / m_images[0].height);
        float imageX0 = (Screen.width - imageWidth) / 2;

        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_blankBackground);

        switch (m_state)
        {
            // Draw LOGO
            case State.LOGO:
                GUI.DrawTexture(new Rect(imageX0, 0, imageWidth, Screen.height), m_images[0]);
                break;
			
			case State.STORY:
				break;
        }
    }
}

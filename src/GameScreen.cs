/*
 * Drives the in-level HUD. A small state machine moves through loading, intro, playing, lightning
 * storm armed and win, and decides which meters, overlays and buttons are visible, while per-frame
 * updates animate the charge meter, recharge needle and timed fades. Awake caches every widget
 * once by name, and Show picks the meter, recharge and discharge skins from the player's upgrade
 * levels, locates the scene managers and re-applies the current state. Level events from
 * EventManager move the state machine, and a win or an armed storm's activation leads to WIN.
 * Button clicks either act in place or freeze time and switch to the pause or store screen.
 */
using UnityEngine;
using System;

public class GameScreen : MenuScreen
{
    const float CRITICAL_ENERGY_FLASH_ANIMATION_DURATION = 2.0f;         /* Duration of critical energy flash animation */
    /// <summary>
    /// Number of full alpha cycles in one flash; divided by the duration it gives the cosine
    /// frequency, 6 / 2.0 = 3 cycles per second.
    /// </summary>
    const float CRITICAL_ENERGY_FLASH_ANIMATION_CYCLES = 6.0f;

    /// <summary>
    /// Needle turn in degrees per second per unit of the battery manager's recharge rate, with the
    /// sign setting the direction about z; a rate of 40 turns the needle 10 degrees per second.
    /// </summary>
    const float RECHARGE_NEEDLE_SPEED_FACTOR = -0.25f;

    /// <summary>
    /// Seconds the win flash takes to fade from full to zero alpha before its object is
    /// deactivated.
    /// </summary>
    const float FLASH_OVERLAY_DURATION = 1.0f;
    /// <summary>
    /// The loading phase lasts at least this many wall-clock seconds, even when the loading-ended
    /// event arrives sooner.
    /// </summary>
    const float LOADING_SEQUENCE_MIN_DURATION = 1.0f;
    /// <summary>
    /// Equals the text fade duration below, so the switch to GAME_ON comes when the level name fade
    /// is due to end, well after the 1-second background fade.
    /// </summary>
    const float INTRO_SEQUENCE_DURATION = 2.5f;
    const float INTRO_BACKGROUND_FADE_DURATION = 1.0f;
    const float INTRO_TEXT_FADE_DURATION = 2.5f;

    /// <summary>
    /// Local x positions for the unlimited battery readout: the MIN pair places number and unit for
    /// minute and second readouts, the D pair for day and hour readouts, where the number is
    /// right-pivoted.
    /// </summary>
    const float NUMBER_LABEL_MIN_XPOS = -30.6f;
    const float NUMBER_LABEL_D_XPOS = -4.24f;
    const float TIME_DESCRIPTOR_LABEL_MIN_XPOS = 26.37f;
    const float TIME_DESCRIPTOR_LABEL_D_XPOS = 24.3f;

    /// <summary>
    /// Indexes m_buttons; NUM is the count of buttons and sizes that array, not a button itself.
    /// </summary>
    public enum HUDButtonType
    {
        LIGHTNING_STORM,
        RECHARGE,
        HINT,
        NUM
    }

    /// <summary>
    /// Visual modes applied by SetButtonState, each a fixed on/off pattern of a button's counters,
    /// sprites and interactive child.
    /// </summary>
    public enum HUDButtonState
    {
        HIDDEN,
        DISABLED,
        INTERACTIVE,
        PRESSED,
    }

    /// <summary>
    /// HUD phases; SetState applies each one's widget layout and Update runs its per-frame work.
    /// LOADING is the enum's default value, so a fresh screen starts there.
    /// </summary>
    enum State
    {
        LOADING,
        INTRO,
        GAME_ON,
        LIGHTNING_STORM_ARMED,
        WIN
    }

    State m_state;
    /// <summary>
    /// Seconds since the last SetState, advanced with scaled game time in INTRO and WIN only.
    /// </summary>
    float m_timer;

    /// <summary>
    /// Cached widgets of one charge meter skin; the four fill sprites share one fill amount and
    /// only their alphas decide which one is seen.
    /// </summary>
    public class ChargeIndicator
    {
        public GameObject container = null;
        public UISprite backgroundNomral = null;
        public UISprite backgroundCritical = null;
        public UISprite markLow = null;
        public UISprite markCritical = null;
        public UIFilledSprite fillNormal = null;
        public UIFilledSprite fillLow = null;
        public UIFilledSprite fillCritical = null;
        public UIFilledSprite fillCriticalBlink = null;
    };
    /// <summary>
    /// Slot i holds the Meter{i} widgets found in Awake, or null when that object is absent; Show
    /// indexes it by the capacity upgrade level.
    /// </summary>
    ChargeIndicator[] m_chargeIndicators = new ChargeIndicator[4];
    public class RechargeIndicator
    {
        public GameObject container = null;
        public UISprite background = null;
        public UISprite needle = null;
    };
    /// <summary>
    /// Slot i holds the Recharge{i} widgets or null; Show indexes it by the recharge upgrade level.
    /// </summary>
    RechargeIndicator[] m_rechargeIndicators = new RechargeIndicator[4];
    public class DischargeIndicator
    {
        public GameObject container = null;
        public UISprite background = null;
    };
    /// <summary>
    /// Slot i holds the Discharge{i} widgets or null; Show indexes it by the discharge upgrade
    /// level.
    /// </summary>
    DischargeIndicator[] m_dischargeIndicators = new DischargeIndicator[4];
    public class HUDButton
    {
        public HUDButtonState state;
        public UIImageButton interactiveButton = null;
        public UISprite spritePressed;
        public UISprite spriteDisabled;
        public UILabel counterEnabled = null;
        public UILabel counterDisabled = null;
    };
    /// <summary>
    /// One entry per HUDButtonType; CacheHUDButton puts an object in every slot, even when its
    /// button is missing from the hierarchy.
    /// </summary>
    HUDButton[] m_buttons = new HUDButton[(int)HUDButtonType.NUM];

    /// <summary>
    /// The skins chosen in Show from the arrays above; SetState and the update methods work only on
    /// these.
    /// </summary>
    ChargeIndicator m_chargeIndicator;
    RechargeIndicator m_rechargeIndicator;
    DischargeIndicator m_dischargeIndicator;

    GameObject m_pauseButton;
    GameObject m_lightningStormOverlay;
    UISprite m_flashOverlay;
    UISprite m_introOverlay;
    UILabel m_levelName;

    /// <summary>
    /// Shown instead of the three battery indicators when unlimited battery is on; its timer child
    /// is shown only in the time-restricted mode.
    /// </summary>
    GameObject m_unlimitedBatteryContainer;
    GameObject m_unlimitedBatteryTimerContainer;
    UILabel m_unlimitedBatteryNumbersLabel;
    UILabel m_unlimitedBatteryTimeDescriptorLabel;

    /// <summary>
    /// Found by type in Show; OnLevelStarted refreshes all of them except the music manager.
    /// </summary>
    BatteryManager m_batteryManager;
    EnergySource m_energySource;
    LightningStormManager m_lightningStormManager;
    MusicManager m_musicManager;

    float m_displayedChargeValue;       /* What we currently display in the charge indicator widget */
    float m_displayedChargeSmoothing;   /* Smoothing variable for SmoothDamp functon */

    /// <summary>
    /// Measured with DateTime rather than Unity time, so the minimum loading wait counts real
    /// seconds regardless of Time.timeScale.
    /// </summary>
    DateTime m_loadingStartTime = DateTime.Now;         /* Time at which loading started */
    bool m_loadingFinished;                             /* Loading ended */

    /// <summary>
    /// Set by a fizzle event and cleared when its timer passes the flash duration, when a recharge
    /// pack is used or when loading starts; while set, the flash controls the critical background's
    /// alpha.
    /// </summary>
    bool m_criticalEnergyFlashAnimationActive;
    float m_criticalEnergyFlashAnimationTimer;

    public override void Awake()
    {
        // find the charge indicators
        for (int i = 0; i < m_chargeIndicators.Length; ++i)
        {
            // Slots run Meter0 to Meter3 and a missing one stays null, but a meter that is found
            // must contain all eight named children, since each lookup result is dereferenced at
            // once.
            GameObject go = Utils.FindGameObject(transform, string.Format("Meter{0}", i), true);
            if (go == null)
            {
                m_chargeIndicators[i] = null;
                continue;
            }

            m_chargeIndicators[i] = new ChargeIndicator();
            m_chargeIndicators[i].container = go;
            m_chargeIndicators[i].backgroundNomral = Utils.FindGameObject(go.transform, "BackgroundNormal", true).GetComponent<UISprite>();
            m_chargeIndicators[i].backgroundCritical = Utils.FindGameObject(go.transform, "BackgroundCritical", true).GetComponent<UISprite>();
            m_chargeIndicators[i].markLow = Utils.FindGameObject(go.transform, "MarkLow", true).GetComponent<UISprite>();
            m_chargeIndicators[i].markCritical = Utils.FindGameObject(go.transform, "MarkCritical", true).GetComponent<UISprite>();
            m_chargeIndicators[i].fillNormal = Utils.FindGameObject(go.transform, "FillNormal", true).GetComponent<UIFilledSprite>();
            m_chargeIndicators[i].fillLow = Utils.FindGameObject(go.transform, "FillLow", true).GetComponent<UIFilledSprite>();
            m_chargeIndicators[i].fillCritical = Utils.FindGameObject(go.transform, "FillCritical", true).GetComponent<UIFilledSprite>();
            m_chargeIndicators[i].fillCriticalBlink = Utils.FindGameObject(go.transform, "FillCriticalBlink", true).GetComponent<UIFilledSprite>();
        }

        // find the recharge indicators
        for (int i = 0; i < m_rechargeIndicators.Length; ++i)
        {
            // Same pattern for Recharge0 to Recharge3; a found one needs both Background and
            // Needle children.
            GameObject go = Utils.FindGameObject(transform, string.Format("Recharge{0}", i), true);
            if (go == null)
            {
                m_rechargeIndicators[i] = null;
                continue;
            }

            m_rechargeIndicators[i] = new RechargeIndicator();
            m_rechargeIndicators[i].container = go;
            m_rechargeIndicators[i].background = Utils.FindGameObject(go.transform, "Background", true).GetComponent<UISprite>();
            m_rechargeIndicators[i].needle = Utils.FindGameObject(go.transform, "Needle", true).GetComponent<UISprite>();
        }

        
        // find the discharge Indicators
        for (int i = 0; i < m_dischargeIndicators.Length; ++i)
        {
            // Same pattern for Discharge0 to Discharge3; a found one needs a Background child.
            GameObject go = Utils.FindGameObject(transform, string.Format("Discharge{0}", i), true);
            if (go == null)
            {
                m_dischargeIndicators[i] = null;
                continue;
            }

            m_dischargeIndicators[i] = new DischargeIndicator();
            m_dischargeIndicators[i].container = go;
            m_dischargeIndicators[i].background = Utils.FindGameObject(go.transform, "Background", true).GetComponent<UISprite>();
        }

        // find buttons
        CacheHUDButton("LightningStormButton", out m_buttons[(int)HUDButtonType.LIGHTNING_STORM]);
        // CacheHUDButton also renames each button's interactive child to these names, and OnClick
        // matches clicks on them.
        CacheHUDButton("RechargeButton", out m_buttons[(int)HUDButtonType.RECHARGE]);
        CacheHUDButton("HintButton", out m_buttons[(int)HUDButtonType.HINT]);

        // pause button
        m_pauseButton = Utils.FindGameObject(transform, "PauseButton", true);

        // overlays
        m_lightningStormOverlay = Utils.FindGameObject(transform, "LightningStormOverlay", true);
        m_flashOverlay = Utils.FindGameObject(transform, "Flash", true).GetComponent<UISprite>();
        m_introOverlay = Utils.FindGameObject(transform, "IntroBackground", true).GetComponent<UISprite>();

        // level name label
        m_levelName = Utils.FindGameObject(transform, "LevelName", true).GetComponent<UILabel>();
        
        // unlimited battery container
        m_unlimitedBatteryContainer = Utils.FindGameObject(transform, "UnlimitedBatteryContainer", true);
        // unlimited battery timer container
        m_unlimitedBatteryTimerContainer = Utils.FindGameObject(m_unlimitedBatteryContainer.transform, "UnlimitedBatteryTimerContainer", true);
        // The timer labels are searched under the timer container, which is itself searched under
        // the unlimited battery container, so the hierarchy must keep this nesting.
        m_unlimitedBatteryNumbersLabel = Utils.FindGameObject(m_unlimitedBatteryTimerContainer.transform, "NumbersLabel", true).GetComponent<UILabel>();
        m_unlimitedBatteryTimeDescriptorLabel = Utils.FindGameObject(m_unlimitedBatteryTimerContainer.transform, "TimeDescriptorLabel", true).GetComponent<UILabel>();

        base.Awake();
    }

    public override void OnEnable()
	{
		// Each subscription added here has a matching removal in OnDisable, so a change to one
		// list must be mirrored in the other.
		EventManager.OnLevelLoadingStarted += OnLevelLoadingStarted;
		EventManager.OnLevelLoadingEnded += OnLevelLoadingEnded;
		EventManager.OnLevelStarted += OnLevelStarted;
        EventManager.OnLevelEnded += OnLevelEnded;
		EventManager.OnLevelWon += OnLevelWon;
		EventManager.OnLightningStormActivated += OnLightningStormActivated;
		EventManager.OnBatteryRechargePackUsed += OnBatteryRechargePackUsed;
        EventManager.OnEnergySourceFizzle += OnEnergySourceFizzle;
        EventManager.OnTutorialMessageShown += OnTutorialMessageShown;
	}

    public override void OnDisable()
	{
        EventManager.OnLevelLoadingStarted -= OnLevelLoadingStarted;
        EventManager.OnLevelLoadingEnded -= OnLevelLoadingEnded;
        EventManager.OnLevelStarted -= OnLevelStarted;
        EventManager.OnLevelEnded -= OnLevelEnded;
        EventManager.OnLevelWon -= OnLevelWon;
        EventManager.OnLightningStormActivated -= OnLightningStormActivated;
        EventManager.OnBatteryRechargePackUsed -= OnBatteryRechargePackUsed;
        EventManager.OnEnergySourceFizzle -= OnEnergySourceFizzle;
        EventManager.OnTutorialMessageShown -= OnTutorialMessageShown;
    }

    /// <summary>
    /// Runs every frame: Escape mirrors the pause button while the pause button is active, which
    /// SetState allows only in GAME_ON and LIGHTNING_STORM_ARMED. Then the current state advances
    /// its timer, fades or animations.
    /// </summary>
    public override void Update()
    {
        // operate outside of the state machine
        if (Input.GetKeyDown(KeyCode.Escape) && m_pauseButton.activeSelf)
        {
            // stop the level music, as the pause button does
            if (m_musicManager)
            {
                m_musicManager.Play(MusicManager.Track.NONE);
            }

            // A zero timeScale makes Time.deltaTime zero, halting every timer and fade in this
            // method until Show sets the scale back to 1.
            Time.timeScale = 0.0f;
            m_menuManager.SetScreen("PauseScreen");
            EventManager.RaiseOnGamePaused();
        }

        // perform state management
        switch (m_state)
        {
            case State.LOADING:
                // Elapsed seconds are the tick difference divided by TicksPerSecond. Both the
                // loading-ended flag and more than 1 second are required, so loading that finishes
                // after 0.4 s still waits until past 1.0 s.
                if (m_loadingFinished &&
                    (DateTime.Now.Ticks - m_loadingStartTime.Ticks) / (float)TimeSpan.TicksPerSecond > LOADING_SEQUENCE_MIN_DURATION)
                {
                    SetState(State.INTRO);
                }
                break;

            case State.INTRO:
                m_timer += Time.deltaTime;
                // Both fades share one timer but have different durations, 1 s for the background
                // and 2.5 s for the level name, so the name stays visible after the background has
                // gone.
                m_introOverlay.alpha = Easing.Apply(1.0f, 0.0f, m_timer, INTRO_BACKGROUND_FADE_DURATION, EasingType.OUT_QUADRATIC);
                m_levelName.alpha = Easing.Apply(1.0f, 0.0f, m_timer, INTRO_TEXT_FADE_DURATION, EasingType.OUT_QUADRATIC);
                if (m_timer >= INTRO_SEQUENCE_DURATION)
                {
                    SetState(State.GAME_ON);
                }
                break;

            case State.WIN:
                m_timer += Time.deltaTime;
                // After one second the flash object is switched off on every frame; the state
                // stays WIN until an event changes it.
                if (m_timer >= FLASH_OVERLAY_DURATION)
                {
                    NGUITools.SetActive(m_flashOverlay.gameObject, false);
                }
                else
                {
                    m_flashOverlay.alpha = Easing.Apply(1.0f, 0.0f, m_timer, FLASH_OVERLAY_DURATION, EasingType.OUT_QUADRATIC);
                }
                break;

            // Reached in GAME_ON and LIGHTNING_STORM_ARMED.
            default:
                // game is running: update the critical energy flash animation
                if (m_criticalEnergyFlashAnimationActive)
                {
                    // The cosine runs at 3 cycles per second. At timer 0 the background alpha is 1
                    // and at 1/6 s it is 0, while the recharge pressed sprite gets the
                    // complementary value, so the two alternate six times in 2 s.
                    m_chargeIndicator.backgroundCritical.alpha = 0.5f + Mathf.Cos(2.0f * Mathf.PI * m_criticalEnergyFlashAnimationTimer * (CRITICAL_ENERGY_FLASH_ANIMATION_CYCLES / CRITICAL_ENERGY_FLASH_ANIMATION_DURATION)) / 2.0f;
                    NGUITools.SetActive(m_buttons[(int)HUDButtonType.RECHARGE].spritePressed.gameObject, true);
                    m_buttons[(int)HUDButtonType.RECHARGE].spritePressed.alpha = 0.5f - Mathf.Cos(2.0f * Mathf.PI * m_criticalEnergyFlashAnimationTimer * (CRITICAL_ENERGY_FLASH_ANIMATION_CYCLES / CRITICAL_ENERGY_FLASH_ANIMATION_DURATION)) / 2.0f;
                    m_criticalEnergyFlashAnimationTimer += Time.deltaTime;
                    if (m_criticalEnergyFlashAnimationTimer >= CRITICAL_ENERGY_FLASH_ANIMATION_DURATION)
                    {
                        // On expiry both alphas return to 1 and the pressed sprite is hidden
                        // again, leaving the background to the threshold rule in
                        // UpdateChargeIndicator.
                        m_criticalEnergyFlashAnimationActive = false;
                        m_chargeIndicator.backgroundCritical.alpha = 1.0f;
                        NGUITools.SetActive(m_buttons[(int)HUDButtonType.RECHARGE].spritePressed.gameObject, false);
                        m_buttons[(int)HUDButtonType.RECHARGE].spritePressed.alpha = 1.0f;
                    }
                }

                // in the WIN state, the widgets are hidden
                UpdateChargeIndicator();
                UpdateRechargeIndicator();
                break;
        }
    }

    /// <summary>
    /// Called when the screen opens. It binds to the current scene's managers, applies the upgrade
    /// skins, places the threshold marks, draws the widgets once and re-applies m_state.
    /// </summary>
    public override void Show(string param = null)
    {
        base.Show(param);

        m_batteryManager = FindObjectOfType(typeof(BatteryManager)) as BatteryManager;
        m_energySource = FindObjectOfType(typeof(EnergySource)) as EnergySource;
        m_lightningStormManager = FindObjectOfType(typeof(LightningStormManager)) as LightningStormManager;
        m_musicManager = FindObjectOfType(typeof(MusicManager)) as MusicManager;

        // initial charge meter
        m_displayedChargeValue = m_batteryManager.charge;

        // find out which skin to use
        m_chargeIndicator = m_chargeIndicators[Profile.Instance.batteries.capacityUpgrade];
        // Only the chosen skin stays active. The upgrade level must be 0 to 3 and its slot
        // non-null, because m_chargeIndicator is dereferenced below and in SetState.
        for (int i = 0; i < m_chargeIndicators.Length; ++i)
        {
            if (m_chargeIndicators[i] != null)
            {
                NGUITools.SetActive(m_chargeIndicators[i].container, i == Profile.Instance.batteries.capacityUpgrade);
            }
        }

        // find out which recharge indicator to use
        m_rechargeIndicator = m_rechargeIndicators[Profile.Instance.batteries.rechargeUpgrade];
        // Same selection, keyed by the recharge upgrade level.
        for (int i = 0; i < m_rechargeIndicators.Length; ++i)
        {
            if (m_rechargeIndicators[i] != null)
            {
                NGUITools.SetActive(m_rechargeIndicators[i].container, i == Profile.Instance.batteries.rechargeUpgrade);
            }
        }

        // find out which discharge indicator to use
        m_dischargeIndicator = m_dischargeIndicators[Profile.Instance.batteries.dischargeUpgrade];
        // Same selection, keyed by the discharge upgrade level.
        for (int i = 0; i < m_dischargeIndicators.Length; ++i)
        {
            if (m_dischargeIndicators[i] != null)
            {
                NGUITools.SetActive(m_dischargeIndicators[i].container, i == Profile.Instance.batteries.dischargeUpgrade);
            }
        }

        // disable unlimited battery container
        NGUITools.SetActive(m_unlimitedBatteryContainer, false);

        // find the relative location of the low and critical marks
        Vector3 markLocalPos = m_chargeIndicator.fillNormal.transform.localPosition;
        // Places the mark at the threshold's fraction of capacity measured up from the bottom of
        // the fill sprite, treating the sprite's local position as its centre and its y scale as
        // its height. Say the height is 200, the threshold 20 and the capacity 100: y drops by 100
        // - 40 = 60, which is 40 units above the bottom edge.
        markLocalPos.y -= ((m_chargeIndicator.fillNormal.transform.localScale.y / 2.0f) - (m_chargeIndicator.fillNormal.transform.localScale.y * (BatteryManager.LOW_CHARGE_THRESHOLD / m_batteryManager.capacity)));
        m_chargeIndicator.markLow.transform.localPosition = markLocalPos;
        markLocalPos = m_chargeIndicator.fillNormal.transform.localPosition;
        markLocalPos.y -= ((m_chargeIndicator.fillNormal.transform.localScale.y / 2.0f) - (m_chargeIndicator.fillNormal.transform.localScale.y * (BatteryManager.CRITICAL_CHARGE_THRESHOLD / m_batteryManager.capacity))); 
        m_chargeIndicator.markCritical.transform.localPosition = markLocalPos;

        // Draws meters and counters once so they are correct before the first Update.
        UpdateChargeIndicator();
        UpdateRechargeIndicator();
        UpdateButtonCounters();
        
        // initial game state is always LOADING
        SetState(m_state);

        // reset timeScale
        Time.timeScale = 1.0f;

        // Force a refresh of the panel so that elements materialize to the beginning of the animation
        m_panel.Refresh();

        // activate the level music
        if (m_musicManager)
        {
            m_musicManager.Play(MusicManager.Track.GAME);
        }
    }

    public override void Hide()
    {
        base.Hide();
    }

    /// <summary>
    /// Handles HUD clicks by button name; the recharge and storm names are the ones CacheHUDButton
    /// gave their interactive children.
    /// </summary>
    public override void OnClick(GameObject button)
    {
        base.OnClick(button);

        // find out if the pause button has been clicked
        if (button.name == "PauseButton")
        {
            // stop the level music
            if (m_musicManager)
            {
                m_musicManager.Play(MusicManager.Track.NONE);
            }

            // Same sequence as the Escape handling in Update: music off, time frozen, pause screen
            // shown, pause event raised.
            Time.timeScale = 0.0f;
            m_menuManager.SetScreen("PauseScreen");
            EventManager.RaiseOnGamePaused();
        }
        else if (button.name == "RechargeButton")
        {
            // if we have recharge packs left, use it...
            if (Profile.Instance.batteries.rechargePacks > 0)
            {
                // Pack use is left to BatteryManager; the counters are then redrawn from the
                // profile's pack count.
                m_batteryManager.UseRechargePack();
                UpdateButtonCounters();
            }
            // ...otherwise open the stores
            else
            {
                // stop the level music
                if (m_musicManager)
                {
                    m_musicManager.Play(MusicManager.Track.NONE);
                }

                // With no packs the same pause sequence runs, but the store screen opens with the
                // UTILITIES parameter and a store-opened event carries this screen's GameObject
                // name.
                Time.timeScale = 0.0f;
                m_menuManager.SetScreen("StoreScreen", "UTILITIES");
                EventManager.RaiseOnGamePaused();
                EventManager.RaiseOnStoreOpened(gameObject.name);
            }
        }
        else if (button.name == "LightningStormButton")
        {
            // if we enough lightning storm left, arm/disarm the lightning storm...
            if (Profile.Instance.lightningStorms.count > 0)
            {
                // Toggle behaviour: from GAME_ON it arms the storm. From any other state it
                // disarms and returns to GAME_ON; in practice that is the armed state, since the
                // button is hidden in the rest.
                if (m_state == State.GAME_ON)
                {
                    m_lightningStormManager.Arm();
                    SetState(State.LIGHTNING_STORM_ARMED);
                }
                else
                {
                    m_lightningStormManager.Disarm();
                    SetState(State.GAME_ON);
                }
            }
            // ...otherwise open the stores
            else
            {
                // stop the level music
                if (m_musicManager)
                {
                    m_musicManager.Play(MusicManager.Track.NONE);
                }

                // With no storms left, the same store-opening sequence as the recharge button
                // runs.
                Time.timeScale = 0.0f;
                m_menuManager.SetScreen("StoreScreen", "UTILITIES");
                EventManager.RaiseOnGamePaused();
                EventManager.RaiseOnStoreOpened(gameObject.name);
            }
        }
    }

    /// <summary>
    /// Starts the loading phase for the level at index; indices of zero or below return at once and
    /// leave state, label and timers untouched.
    /// </summary>
    private void OnLevelLoadingStarted(int index)
    {
        if (index <= 0)
        {
            return;
        }

        // update the name label indicating the current level
        if (m_levelName)
        {
            WorldManager worldManager = FindObjectOfType(typeof(WorldManager)) as WorldManager;
            // The label text is the world manager's formatted name for this index, built with the
            // localized prefix string.
            m_levelName.text = worldManager.GetFormattedLevelName(index, StringManager.Instance.GetString("MENU_PAUSE_LEVEL_PREFIX"));
        }

        // record time the loading sequence started
        m_loadingStartTime = DateTime.Now;
        // loading not completed yet
        m_loadingFinished = false;

        // A flash left over from the previous level is cancelled so it does not run into the new
        // one.
        m_criticalEnergyFlashAnimationActive = false;

        SetState(State.LOADING);
    }
  
    private void OnLevelLoadingEnded()
    {
        // Only marks loading as done; the switch to INTRO waits in Update for the minimum
        // duration.
        m_loadingFinished = true;
    }

    private void OnLevelStarted(Level level)
    {
        // Show ran before the level scene was loaded, so it found the previous scene's managers.
        m_batteryManager = FindObjectOfType(typeof(BatteryManager)) as BatteryManager;
        m_energySource = FindObjectOfType(typeof(EnergySource)) as EnergySource;
        m_lightningStormManager = FindObjectOfType(typeof(LightningStormManager)) as LightningStormManager;
    }

    private void OnLevelWon(Level level)
    {
        // Goes straight to WIN, which hides the HUD and starts the flash fade.
        SetState(State.WIN);
    }

    /// <summary>
    /// Assigns m_state directly instead of calling SetState, so the HUD layout and timer stay as
    /// they were while the stats screen is up. When Show runs again, its SetState(m_state) applies
    /// the LOADING layout.
    /// </summary>
    private void OnLevelEnded(Level level)
    {
        // always show the intro screen during the loading process
        NGUITools.SetActive(m_introOverlay.gameObject, true);
        m_introOverlay.alpha = 1.0f;

        // hide the level name during the loading process
        NGUITools.SetActive(m_levelName.gameObject, false);

        // state management
        m_state = State.LOADING;

        // pause the game
        Time.timeScale = 0.0f;

        // show the stats screen
        m_menuManager.SetScreen("StatsScreen", "animate");
        EventManager.RaiseOnGamePaused();
    }

    private void OnLightningStormActivated(LightningStormManager manager)
    {
        // An activation counts as a win only while this screen has the storm armed; in any other
        // state it is ignored.
        if (m_state == State.LIGHTNING_STORM_ARMED)
        {
            SetState(State.WIN);
        }
    }

    private void OnBatteryRechargePackUsed()
    {
        // Cuts the flash short. The pressed sprite is hidden and its alpha restored here, while
        // the critical background's alpha returns to the threshold rule in UpdateChargeIndicator
        // on the next frame.
        m_criticalEnergyFlashAnimationActive = false;
        NGUITools.SetActive(m_buttons[(int)HUDButtonType.RECHARGE].spritePressed.gameObject, false);
        m_buttons[(int)HUDButtonType.RECHARGE].spritePressed.alpha = 1.0f;
    }

    private void OnEnergySourceFizzle(EnergySource source)
    {
        // Each fizzle restarts the two-second flash from zero, even if one is already running.
        m_criticalEnergyFlashAnimationActive = true;
        m_criticalEnergyFlashAnimationTimer = 0.0f;
    }

    void OnTutorialMessageShown(TutorialMessage message)
    {
        // Only messages that award storms change the storm count, so only they trigger a redraw of
        // the counters.
        if (message.awardLightningStorms)
        {
            UpdateButtonCounters();
        }
    }

    /// <summary>
    /// Records the state, resets m_timer and sets the visibility of every HUD element for that
    /// state, then refreshes the panel; the per-frame behaviour of each state is in Update.
    /// </summary>
    void SetState(State state)
    {
        m_state = state;
        m_timer = 0.0f;

        switch (state)
        {
            case State.LOADING:
                // LOADING and INTRO show nearly the same layout: opaque intro background and level
                // name, with every meter, overlay, HUD button and the pause button hidden.
                NGUITools.SetActive(m_introOverlay.gameObject, true); m_introOverlay.alpha = 1.0f;
                NGUITools.SetActive(m_levelName.gameObject, true); m_levelName.alpha = 1.0f;
                NGUITools.SetActive(m_chargeIndicator.container, false);
                NGUITools.SetActive(m_rechargeIndicator.container, false);
                NGUITools.SetActive(m_dischargeIndicator.container, false);
                NGUITools.SetActive(m_unlimitedBatteryContainer, false);
                NGUITools.SetActive(m_lightningStormOverlay, false);
                NGUITools.SetActive(m_flashOverlay.gameObject, false);
                SetButtonState(m_buttons[(int)HUDButtonType.HINT], HUDButtonState.HIDDEN);
                SetButtonState(m_buttons[(int)HUDButtonType.LIGHTNING_STORM], HUDButtonState.HIDDEN);
                SetButtonState(m_buttons[(int)HUDButtonType.RECHARGE], HUDButtonState.HIDDEN);
                NGUITools.SetActive(m_pauseButton, false);
                break;

            case State.INTRO:
                NGUITools.SetActive(m_introOverlay.gameObject, true); m_flashOverlay.alpha = 1.0f;
                NGUITools.SetActive(m_levelName.gameObject, true); m_levelName.alpha = 1.0f;
                NGUITools.SetActive(m_chargeIndicator.container, false);
                NGUITools.SetActive(m_rechargeIndicator.container, false);
                NGUITools.SetActive(m_dischargeIndicator.container, false);
                NGUITools.SetActive(m_unlimitedBatteryContainer, false);
                NGUITools.SetActive(m_lightningStormOverlay, false);
                NGUITools.SetActive(m_flashOverlay.gameObject, false);
                SetButtonState(m_buttons[(int)HUDButtonType.HINT], HUDButtonState.HIDDEN);
                SetButtonState(m_buttons[(int)HUDButtonType.LIGHTNING_STORM], HUDButtonState.HIDDEN);
                SetButtonState(m_buttons[(int)HUDButtonType.RECHARGE], HUDButtonState.HIDDEN);
                NGUITools.SetActive(m_pauseButton, false);
                break;

            // Which meters show depends on the profile's unlimited battery mode: any mode other
            // than OFF shows the unlimited container in place of the three indicators.
            case State.GAME_ON:
                // hide battery meters if unlimited battery is not off
                if (Profile.Instance.batteries.unlimitedBatteryState != BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_OFF)
                {
                    // show unlimited battery container
                    NGUITools.SetActive(m_unlimitedBatteryContainer, true);
                    // show the timer only for the restricted version
                    if (Profile.Instance.batteries.unlimitedBatteryState == BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_TIME_RESTRICTED)
                    {
                        // show time left for unlimited battery
                        NGUITools.SetActive(m_unlimitedBatteryTimerContainer, true);
                    }
                    else
                    {
                        // hide time left for unlimited battery
                        NGUITools.SetActive(m_unlimitedBatteryTimerContainer, false);
                    }

                    // hide other containers
                    NGUITools.SetActive(m_chargeIndicator.container, false);
                    NGUITools.SetActive(m_rechargeIndicator.container, false);
                    NGUITools.SetActive(m_dischargeIndicator.container, false);
                }
                else
                {
                    // hide unlimited battery containerS
                    NGUITools.SetActive(m_unlimitedBatteryContainer, false);

                    // show other containers
                    NGUITools.SetActive(m_chargeIndicator.container, true);
                    NGUITools.SetActive(m_rechargeIndicator.container, true);
                    NGUITools.SetActive(m_dischargeIndicator.container, true);
                }
                NGUITools.SetActive(m_lightningStormOverlay, false);
                NGUITools.SetActive(m_introOverlay.gameObject, false);
                NGUITools.SetActive(m_flashOverlay.gameObject, false);
                NGUITools.SetActive(m_levelName.gameObject, false);
                SetButtonState(m_buttons[(int)HUDButtonType.HINT], HUDButtonState.HIDDEN);
                // Storm and recharge become clickable, and the counters are redrawn because the
                // profile may have changed since they were last drawn.
                SetButtonState(m_buttons[(int)HUDButtonType.LIGHTNING_STORM], HUDButtonState.INTERACTIVE);
                SetButtonState(m_buttons[(int)HUDButtonType.RECHARGE], HUDButtonState.INTERACTIVE);
                UpdateButtonCounters();
                NGUITools.SetActive(m_pauseButton, true);
                break;

            // Leaves the indicator containers as GAME_ON set them; only the overlay and the
            // buttons change, with the storm button drawn pressed and recharge disabled.
            case State.LIGHTNING_STORM_ARMED:
                NGUITools.SetActive(m_lightningStormOverlay, true);
                NGUITools.SetActive(m_flashOverlay.gameObject, false);
                NGUITools.SetActive(m_introOverlay.gameObject, false);
                SetButtonState(m_buttons[(int)HUDButtonType.HINT], HUDButtonState.HIDDEN);
                SetButtonState(m_buttons[(int)HUDButtonType.LIGHTNING_STORM], HUDButtonState.PRESSED);
                SetButtonState(m_buttons[(int)HUDButtonType.RECHARGE], HUDButtonState.DISABLED);
                UpdateButtonCounters();
                NGUITools.SetActive(m_pauseButton, true);
                break;

            case State.WIN:
                // WIN hides the whole HUD. The flash starts at zero alpha, and Update then eases
                // it from 1 to 0 over FLASH_OVERLAY_DURATION.
                NGUITools.SetActive(m_chargeIndicator.container, false);
                NGUITools.SetActive(m_rechargeIndicator.container, false);
                NGUITools.SetActive(m_dischargeIndicator.container, false);
                NGUITools.SetActive(m_unlimitedBatteryContainer, false);
                NGUITools.SetActive(m_lightningStormOverlay, false);
                NGUITools.SetActive(m_introOverlay.gameObject, false);
                m_flashOverlay.GetComponent<UISprite>().alpha = 0.0f;
                NGUITools.SetActive(m_flashOverlay.gameObject, true);
                NGUITools.SetActive(m_levelName.gameObject, false);
                SetButtonState(m_buttons[(int)HUDButtonType.HINT], HUDButtonState.HIDDEN);
                SetButtonState(m_buttons[(int)HUDButtonType.LIGHTNING_STORM], HUDButtonState.HIDDEN);
                SetButtonState(m_buttons[(int)HUDButtonType.RECHARGE], HUDButtonState.HIDDEN);
                UpdateButtonCounters();
                NGUITools.SetActive(m_pauseButton, false);
                break;
        }

        // force a refresh of the panel to avoid flickering elements
        m_panel.Refresh();
    }

    /// <summary>
    /// Fills a HUDButton from the child transform with the given name. If that child is missing the
    /// object comes back empty; otherwise its four counter and sprite children must exist. The
    /// optional Button child is renamed to the container's name so OnClick can tell the buttons
    /// apart.
    /// </summary>
    void CacheHUDButton(string name, out HUDButton button)
    {
        button = new HUDButton();
        Transform t = Utils.FindTransform(transform, name, true);
        if (t == null)
        {
            return;
        }
        button.counterDisabled = Utils.FindGameObject(t, "CounterDisabled", true).GetComponent<UILabel>();
        button.counterEnabled = Utils.FindGameObject(t, "CounterEnabled", true).GetComponent<UILabel>();
        button.spriteDisabled = Utils.FindGameObject(t, "SpriteDisabled", true).GetComponent<UISprite>();
        button.spritePressed = Utils.FindGameObject(t, "SpritePressed", true).GetComponent<UISprite>();
        GameObject btn = Utils.FindGameObject(t, "Button", true);
        if(btn)
        {
            button.interactiveButton = btn.GetComponent<UIImageButton>();
            button.interactiveButton.name = name;
        }
    }

    void UpdateButtonCounters()
    {
        // Enabled and disabled labels always carry the same number, so a later state change can
        // swap them without a redraw. The hint counters are fixed at 0.
        m_buttons[(int)HUDButtonType.HINT].counterDisabled.text = "0";
        m_buttons[(int)HUDButtonType.HINT].counterEnabled.text = "0";
        m_buttons[(int)HUDButtonType.LIGHTNING_STORM].counterDisabled.text = Profile.Instance.lightningStorms.count.ToString();
        m_buttons[(int)HUDButtonType.LIGHTNING_STORM].counterEnabled.text = Profile.Instance.lightningStorms.count.ToString();
        m_buttons[(int)HUDButtonType.RECHARGE].counterDisabled.text = Profile.Instance.batteries.rechargePacks.ToString();
        m_buttons[(int)HUDButtonType.RECHARGE].counterEnabled.text = Profile.Instance.batteries.rechargePacks.ToString();
    }

    /// <summary>
    /// Each state is a fixed pattern: HIDDEN shows nothing; DISABLED shows the disabled counter and
    /// sprite; INTERACTIVE shows the enabled counter and the interactive button; PRESSED adds the
    /// pressed sprite to that. The interactive child is optional and skipped when absent.
    /// </summary>
    void SetButtonState(HUDButton button, HUDButtonState state)
    {
        button.state = state;
        switch (state)
        {
            case HUDButtonState.HIDDEN:
                NGUITools.SetActive(button.counterDisabled.gameObject, false);
                NGUITools.SetActive(button.counterEnabled.gameObject, false);
                NGUITools.SetActive(button.spriteDisabled.gameObject, false);
                NGUITools.SetActive(button.spritePressed.gameObject, false);
                if (button.interactiveButton != null)
                {
                    NGUITools.SetActive(button.interactiveButton.gameObject, false);
                }
                break;

            case HUDButtonState.DISABLED:
                NGUITools.SetActive(button.counterDisabled.gameObject, true);
                NGUITools.SetActive(button.counterEnabled.gameObject, false);
                NGUITools.SetActive(button.spriteDisabled.gameObject, true);
                NGUITools.SetActive(button.spritePressed.gameObject, false);
                if (button.interactiveButton != null)
                {
                    NGUITools.SetActive(button.interactiveButton.gameObject, false);
                }
                break;
            
            case HUDButtonState.INTERACTIVE:
                NGUITools.SetActive(button.counterDisabled.gameObject, false);
                NGUITools.SetActive(button.counterEnabled.gameObject, true);
                NGUITools.SetActive(button.spriteDisabled.gameObject, false);
                NGUITools.SetActive(button.spritePressed.gameObject, false);
                if (button.interactiveButton != null)
                {
                    NGUITools.SetActive(button.interactiveButton.gameObject, true);
                }
                break;

            case HUDButtonState.PRESSED:
                NGUITools.SetActive(button.counterDisabled.gameObject, false);
                NGUITools.SetActive(button.counterEnabled.gameObject, true);
                NGUITools.SetActive(button.spriteDisabled.gameObject, false);
                NGUITools.SetActive(button.spritePressed.gameObject, true);
                if (button.interactiveButton != null)
                {
                    NGUITools.SetActive(button.interactiveButton.gameObject, true);
                }
                break;
        }
    }

    /// <summary>
    /// Each call refreshes either the unlimited battery countdown or the charge meter. The
    /// time-restricted mode takes the countdown branch, and every other mode, including unlimited
    /// without a timer, takes the meter branch.
    /// </summary>
    void UpdateChargeIndicator()
    {
        // Stays null until Show picks a skin.
        if (m_chargeIndicator == null)
        {
            return;
        }

        if (Profile.Instance.batteries.unlimitedBatteryState == BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_TIME_RESTRICTED)
        {
            TimeSpan batteryTimeLeft = m_batteryManager.GetTimeLeftForUnlimittedBattery();
            Transform numberLabelTransform = m_unlimitedBatteryNumbersLabel.transform;
            Transform timeDescriptorLableTransform = m_unlimitedBatteryTimeDescriptorLabel.transform;

            // Picks the largest unit the time left exceeds and shows only that component: 2 days 3
            // hours gives 2 with the day text, 3 h 20 min gives 3, 45 min 30 s gives 45, and 40 s
            // gives 40. Day and hour numbers are right-pivoted at the D positions; minutes and
            // seconds are zero-padded to two digits and centred at the MIN positions.
            if(batteryTimeLeft > TimeSpan.FromDays(1.0d))
            {
                // move numbers label to the right
                numberLabelTransform.localPosition = new Vector3(NUMBER_LABEL_D_XPOS, numberLabelTransform.localPosition.y, numberLabelTransform.localPosition.z);
                // update the time left
                m_unlimitedBatteryNumbersLabel.pivot = UIWidget.Pivot.Right;
                m_unlimitedBatteryNumbersLabel.text = batteryTimeLeft.Days.ToString();
                // move time descriptor lable to the right
                timeDescriptorLableTransform.localPosition = new Vector3(TIME_DESCRIPTOR_LABEL_D_XPOS, timeDescriptorLableTransform.localPosition.y, timeDescriptorLableTransform.localPosition.z);            
                // update the time descriptor
                m_unlimitedBatteryTimeDescriptorLabel.text = StringManager.Instance.GetString("UNLIMITED_BATTERY_TIMER_DAY");
            }
            else if(batteryTimeLeft > TimeSpan.FromHours(1.0d))
            {
                // move numbers label to the right
                numberLabelTransform.localPosition = new Vector3(NUMBER_LABEL_D_XPOS, numberLabelTransform.localPosition.y, numberLabelTransform.localPosition.z);
                // update the time left
                m_unlimitedBatteryNumbersLabel.pivot = UIWidget.Pivot.Right;
                m_unlimitedBatteryNumbersLabel.text = batteryTimeLeft.Hours.ToString();
                // move time descriptor lable to the right
                timeDescriptorLableTransform.localPosition = new Vector3(TIME_DESCRIPTOR_LABEL_D_XPOS, timeDescriptorLableTransform.localPosition.y, timeDescriptorLableTransform.localPosition.z);
                // update the time descriptor
                m_unlimitedBatteryTimeDescriptorLabel.text = StringManager.Instance.GetString("UNLIMITED_BATTERY_TIMER_HOUR");
            }
            else if(batteryTimeLeft > TimeSpan.FromMinutes(1.0d))
            {
                // move numbers label to the left
                numberLabelTransform.localPosition = new Vector3(NUMBER_LABEL_MIN_XPOS, numberLabelTransform.localPosition.y, numberLabelTransform.localPosition.z);
                // update the time left
                m_unlimitedBatteryNumbersLabel.pivot = UIWidget.Pivot.Center;
                m_unlimitedBatteryNumbersLabel.text = batteryTimeLeft.Minutes.ToString("00");
                // move time descriptor lable to the left
                timeDescriptorLableTransform.localPosition = new Vector3(TIME_DESCRIPTOR_LABEL_MIN_XPOS, timeDescriptorLableTransform.localPosition.y, timeDescriptorLableTransform.localPosition.z);
                // update the time descriptor
                m_unlimitedBatteryTimeDescriptorLabel.text = StringManager.Instance.GetString("UNLIMITED_BATTERY_TIMER_MINUTE");
            }
            else
            {
                // move numbers label to the left
                numberLabelTransform.localPosition = new Vector3(NUMBER_LABEL_MIN_XPOS, numberLabelTransform.localPosition.y, numberLabelTransform.localPosition.z);
                // update the time left
                m_unlimitedBatteryNumbersLabel.pivot = UIWidget.Pivot.Center;
                m_unlimitedBatteryNumbersLabel.text = batteryTimeLeft.Seconds.ToString("00");
                // move time descriptor lable
                timeDescriptorLableTransform.localPosition = new Vector3(TIME_DESCRIPTOR_LABEL_MIN_XPOS, timeDescriptorLableTransform.localPosition.y, timeDescriptorLableTransform.localPosition.z);
                // update the time descriptor
                m_unlimitedBatteryTimeDescriptorLabel.text = StringManager.Instance.GetString("UNLIMITED_BATTERY_TIMER_SECOND");
            }
        }
        else
        {
            // always let the number on the meter catch up with the energy gain (the animation may some seconds to sync)
            if (m_batteryManager.charge <= m_displayedChargeValue)
            {
                // Drops are shown at once, while rises ease in with SmoothDamp at a 0.25 s
                // smoothing time. The velocity is kept in m_displayedChargeSmoothing between
                // frames.
                m_displayedChargeValue = m_batteryManager.charge;
            }
            else
            {
                m_displayedChargeValue = Mathf.SmoothDamp(m_displayedChargeValue, m_batteryManager.charge, ref m_displayedChargeSmoothing, 0.25f);
            }
            // Fraction of capacity, so 30 of 100 gives 0.3. All four fills get the same amount, so
            // swapping their alphas never changes the level shown.
            float fillCurrent = m_displayedChargeValue / m_batteryManager.capacity;
            m_chargeIndicator.fillNormal.fillAmount = fillCurrent;
            m_chargeIndicator.fillLow.fillAmount = fillCurrent;
            m_chargeIndicator.fillCritical.fillAmount = fillCurrent;
            m_chargeIndicator.fillCriticalBlink.fillAmount = fillCurrent;

            // update bg and fill alpha (whether the meter will blink)
            m_chargeIndicator.fillNormal.alpha = m_displayedChargeValue >= BatteryManager.LOW_CHARGE_THRESHOLD ? 1.0f : 0.0f;
            m_chargeIndicator.fillLow.alpha = m_displayedChargeValue < BatteryManager.LOW_CHARGE_THRESHOLD && m_displayedChargeValue >= BatteryManager.CRITICAL_CHARGE_THRESHOLD ? 1.0f : 0.0f;
            m_chargeIndicator.fillCritical.alpha = m_displayedChargeValue < BatteryManager.CRITICAL_CHARGE_THRESHOLD ? 1.0f : 0.0f;
            // The blink overlay alpha swings between 0 and 1, at 5 rad/s of game time.
            m_chargeIndicator.fillCriticalBlink.alpha = m_displayedChargeValue < BatteryManager.CRITICAL_CHARGE_THRESHOLD ? 0.5f + (Mathf.Sin(5.0f * Time.time) / 2.0f) : 0.0f;
            // While the fizzle flash runs, Update sets this background's alpha instead.
            if (!m_criticalEnergyFlashAnimationActive)
            {
                m_chargeIndicator.backgroundCritical.alpha = m_displayedChargeValue < BatteryManager.CRITICAL_CHARGE_THRESHOLD ? 1.0f : 0.0f;
            }
        }
    }

    void UpdateRechargeIndicator()
    {
        // if unlimited battery is in use, nothing to do here until this function is supported
        if (Profile.Instance.batteries.unlimitedBatteryState != BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_OFF)
        {
            return;
        }

        // update the needle rotation
        if (m_energySource)
        {
            // The needle turns only while the energy source is unpowered, or its degree is zero or
            // less, and the battery is below capacity; otherwise it holds its angle.
            if (!m_energySource.powered || m_energySource.degree <= 0)
            {
                if (m_batteryManager.charge < m_batteryManager.capacity)
                {
                    Transform trans = m_rechargeIndicator.needle.transform;
                    // Rotation accumulates on the transform frame by frame, scaled by game time,
                    // so it stops while timeScale is 0.
                    trans.Rotate(0.0f, 0.0f, RECHARGE_NEEDLE_SPEED_FACTOR * Time.deltaTime * m_batteryManager.rechargeRate);
                }
            }
        }
    }
}

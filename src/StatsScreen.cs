/*
 * Runs the end-of-level results screen as a timed state machine. Show reads the finished level's
 * stats, records the reward and progress in the profile once, then starts at INITIAL. Update then
 * moves to the next state each time the current state's duration has passed, animating the
 * optional world-completed banner, the stars, the perfect badge, the coin counts and a counter
 * flash, while SetState prepares the widgets each time a state is entered. The animated sequence
 * ends in DONE, where SetState lays out every final value, so a reshow without a parameter jumps
 * straight there. The buttons in OnClick leave the screen and halt the sequence.
 */
using UnityEngine;

public class StatsScreen : MenuScreen {

    /// <summary>
    /// Each value is also the index of its duration in STATE_DURATION, so adding or reordering
    /// states needs the same change there.
    /// </summary>
    private enum State { 
		HIDDEN = 0,
		INITIAL,
		WORLD_COMPLETED_SHOWING,
		WORLD_COMPLETED_ANIMATION_DOWN,
		WORLD_COMPLETED_ANIMATION_UP,
		WORLD_COMPLETED_DELAY,
		STARS_ANIMATION, 
		STARS_DELAY, 
		PERFECT_ANIMATION, 
		PERFECT_DELAY, 
		COINS_ANIMATION, 
		COINS_DELAY, 
		COINS_EARNED_ANIMATION,
		COINS_EARNED_DELAY,
		COINS_COUNTER_FLASH_ANIMATION,
		COINS_COUNTER_FLASH_DELAY,
		UNUSED_OBJECTS_ANIMATION,
	    UNUSED_OBJECTS_DELAY,
		DONE
	};
	
	/// <summary>
	/// Seconds each state lasts, one entry per State in declaration order, 19 of each. A
	/// zero-length state moves on at the first Update that sees it, because a timer of 0 already
	/// meets the &gt;= check.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[] {
		0.0f, // HIDDEN
		0.0f, // INITIAL
		3.5f, // WORLD_COMPLETED_SHOWING
		0.2f, // WORLD_COMPLETED_ANIMATION_DOWN
		0.35f, // WORLD_COMPLETED_ANIMATION_UP
		0.5f, // WORLD_COMPLETED_DELAY
		0.2f, // STARS_ANIMATION
		0.75f, // STARS_DELAY
		0.25f, // PERFECT_ANIMATION
		0.75f, // PERFECT_DELAY
		0.75f, // COINS_ANIMATION
		0.75f, // COINS_DELAY
		0.75f, // COINS_EARNED_ANIMATION
		0.0f, // COINS_EARNED_DELAY
		0.5f, // COINS_COUNTER_FLASH_ANIMATION
		0.25f, // COINS_COUNTER_FLASH_DELAY
		0.5f, // UNUSED_OBJECTS_ANIMATION
		0.0f, // UNUSED_OBJECTS_DELAY
	    0.0f // DONE
	};
	
	private const float WORLD_COMPLETED_DEFAULT_X = 0.0f;
	private const float WORLD_COMPLETED_DEFAULT_Y = 0.0f;
	/// <summary>
	/// The banner dips from 0 to -40 and then flies up to 700 in local units before it is hidden.
	/// </summary>
	private const float WORLD_COMPLETED_BOTTOM_Y = -40.0f;
	private const float WORLD_COMPLETED_TOP_Y = 700.0f;

	/// <summary>
	/// These are multipliers on the authored scale: stars start at four times and the badge at six
	/// times their size, and both shrink to 1.
	/// </summary>
	private const float STARS_ANIMATION_SCALE_START = 4.0f;
	private const float STARS_ANIMATION_SCALE_END = 1.0f;
	private const float PERFECT_ANIMATION_SCALE_START = 6.0f;
	private const float PERFECT_ANIMATION_SCALE_END = 1.0f;

    public AudioClip[] m_starSounds;
	public AudioClip m_worldCompleteShowSound;
	public AudioClip m_worldCompleteHideSound;
	public AudioClip m_perfectSound;
	
	/// <summary>
	/// m_timer counts real seconds spent in m_state and is reset by every SetState; m_lastUpdate is
	/// the realtime stamp of the previous Update.
	/// </summary>
	private State m_state;
	private float m_timer;
	private float m_lastUpdate;
	/// <summary>
	/// Index of the star being animated; it also picks that star's sound from m_starSounds.
	/// </summary>
	private int m_animationIndex;
	/// <summary>
	/// Authored scales captured in Awake. Every animated scale is a multiple of these, so they must
	/// be read before any animation changes the objects.
	/// </summary>
	private Vector3 m_starAnimationInitialScale;
	private Vector3 m_perfectAnimationInitialScale;
	
	private Game m_game;
	private LevelStats m_stats;
	/// <summary>
	/// Player balance when Show ran, the base the total counter counts up from.
	/// </summary>
	private int m_coinsInitial;
	/// <summary>
	/// Only the coins beyond the best previously awarded for this level. It is set by UpdtaeProfile
	/// and kept across reshows.
	/// </summary>
	private int m_coinsEarned;
	private bool m_showWorldCompleted;

	private GameObject m_worldCompletedContainer;
	private GameObject[] m_stars = new GameObject[3];
	private GameObject m_perfect;
	
	private UILabel m_worldCompletedText;
	private UILabel m_coinsAwardedValue;
	private UILabel m_coinsEarnedValue;
	private UILabel m_coinsTotalValue;
	private UISprite m_coinsTotalFlash;
	private UILabel m_unusedObjectsValue;
	
    public override void Awake() {
		m_worldCompletedContainer = Utils.FindGameObject(transform, "WorldCompleted");
		m_worldCompletedText = Utils.FindGameObject(m_worldCompletedContainer.transform, "Line3").GetComponent<UILabel>();
		m_coinsAwardedValue = Utils.FindGameObject(transform, "CoinsAwardedValue").GetComponent<UILabel>();
		m_coinsEarnedValue = Utils.FindGameObject(transform, "CoinsEarnedValue").GetComponent<UILabel>();
		m_coinsTotalValue = Utils.FindGameObject(transform, "CoinCounterValue").GetComponent<UILabel>();
		m_coinsTotalFlash = Utils.FindGameObject(transform, "CoinCounterFlash").GetComponent<UISprite>();
		m_perfect = Utils.FindGameObject(transform, "Perfect");
		// The stars are looked up as StatsStar1, StatsStar2 and StatsStar3.
		for(int i = 0; i < m_stars.Length; ++i) {
			m_stars[i] = Utils.FindGameObject(transform, "StatsStar" + (i + 1));
		}
		m_unusedObjectsValue = Utils.FindGameObject(transform, "UnusedObjectsValue").GetComponent<UILabel>();
		// HIDDEN has no setup in SetState and no case in Update, so the screen stays idle until
		// Show starts a sequence.
		SetState(State.HIDDEN);
		// Star 0's scale serves as the base for all three stars.
		m_starAnimationInitialScale = m_stars[0].transform.localScale;
		m_perfectAnimationInitialScale = m_perfect.transform.localScale;
		base.Awake();
	}
	
	public override void Update() {
		// Real time is used instead of Time.deltaTime, so the sequence advances whatever
		// Time.timeScale is set to.
		float deltaTime = Time.realtimeSinceStartup - m_lastUpdate;
		m_lastUpdate = Time.realtimeSinceStartup;
		
		switch(m_state) {
			case State.INITIAL:
				m_timer += deltaTime;
				// INITIAL lasts zero seconds, so this branch fires on the first Update after Show.
				// It picks the first step: the banner, then stars if any light detector was
				// activated, otherwise coins.
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					if(m_showWorldCompleted) {
						SetState(State.WORLD_COMPLETED_SHOWING);
					}
					else if(m_stats.lightDetectorsActivated > 0) {
						SetState(State.STARS_ANIMATION);
					}
					else {
						SetState(State.COINS_ANIMATION);
					}
				}
			break;
			
			case State.WORLD_COMPLETED_SHOWING:
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.WORLD_COMPLETED_ANIMATION_DOWN);
				}
			break;
			
			case State.WORLD_COMPLETED_ANIMATION_DOWN:
				// The position is sampled from the timer before the increment, so the first frame
				// shows the start value. The exact end value is pinned by the next state's setup.
				float posY = Easing.Apply(WORLD_COMPLETED_DEFAULT_Y, WORLD_COMPLETED_BOTTOM_Y, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				m_worldCompletedContainer.transform.localPosition = new Vector3(m_worldCompletedContainer.transform.localPosition.x, posY, m_worldCompletedContainer.transform.localPosition.z);
				
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.WORLD_COMPLETED_ANIMATION_UP);
				}
			break;
			
			case State.WORLD_COMPLETED_ANIMATION_UP:
				// The banner rises from -40 to 700 over 0.35 s; WORLD_COMPLETED_DELAY then
				// deactivates the container.
				float posYUp =  Easing.Apply(WORLD_COMPLETED_BOTTOM_Y, WORLD_COMPLETED_TOP_Y, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);
				m_worldCompletedContainer.transform.localPosition = new Vector3(m_worldCompletedContainer.transform.localPosition.x, posYUp, m_worldCompletedContainer.transform.localPosition.z);
				
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.WORLD_COMPLETED_DELAY);
				}
			break;
			
			case State.WORLD_COMPLETED_DELAY:
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					if(m_stats.lightDetectorsActivated > 0) {
						SetState(State.STARS_ANIMATION);
					}
					else {
						SetState(State.COINS_ANIMATION);
					}
				}
			break;
			
			case State.STARS_ANIMATION:
				m_stars[m_animationIndex].transform.localScale =  m_starAnimationInitialScale * Easing.Apply(STARS_ANIMATION_SCALE_START, STARS_ANIMATION_SCALE_END, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// The final scale is set explicitly because the last sample was taken before
					// the timer reached the duration.
					m_stars[m_animationIndex].transform.localScale = m_starAnimationInitialScale * STARS_ANIMATION_SCALE_END;
					m_animationIndex++;

					// Re-entering STARS_ANIMATION through SetState resets the timer and reveals
					// the next star. With 2 detectors, stars 0 and 1 animate and then STARS_DELAY
					// follows.
					if(m_animationIndex < m_stats.lightDetectorsActivated) {
						SetState(State.STARS_ANIMATION);
					}
					else {
						SetState(State.STARS_DELAY);
					}
				}
			break;
			
			case State.STARS_DELAY:
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// The perfect badge plays only for a perfected run; otherwise the coins come
					// next.
					if(m_stats.perfected) {
						SetState(State.PERFECT_ANIMATION);
					}
					else {
						SetState(State.COINS_ANIMATION);
					}
				}
			break;
				
			case State.PERFECT_ANIMATION:
				m_perfect.transform.localScale =  m_perfectAnimationInitialScale * Easing.Apply(PERFECT_ANIMATION_SCALE_START, PERFECT_ANIMATION_SCALE_END, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					m_perfect.transform.localScale = m_perfectAnimationInitialScale * PERFECT_ANIMATION_SCALE_END;
					SetState(State.PERFECT_DELAY);
				}
			break;
			
			case State.PERFECT_DELAY:
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.COINS_ANIMATION);
				}
			break;
				
			case State.COINS_ANIMATION:
				// Awarded coins count up from 0 to the level's total over 0.75 s, rounded up so a
				// partial coin shows as the next whole one. The exact total is written when the
				// state ends.
				m_coinsAwardedValue.text = string.Format("{0:n0}", Mathf.CeilToInt(Easing.Apply(0.0f, m_stats.coins, m_timer, STATE_DURATION[(int)m_state], EasingType.LINEAR)));
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					m_coinsAwardedValue.text = string.Format("{0:n0}", m_stats.coins);
					SetState(State.COINS_DELAY);
				}
			break;
			
			case State.COINS_DELAY:
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.COINS_EARNED_ANIMATION);
				}
			break;
				
			case State.COINS_EARNED_ANIMATION:
				// The +earned label and the balance move together. The balance goes from
				// m_coinsInitial to m_coinsInitial + m_coinsEarned, for example from 120 to 140
				// when 20 were earned.
				m_coinsEarnedValue.text = string.Format("+{0:n0}", Mathf.CeilToInt(Easing.Apply(0.0f, m_coinsEarned, m_timer, STATE_DURATION[(int)m_state], EasingType.LINEAR)));
				m_coinsTotalValue.text = string.Format("{0:n0}", Mathf.CeilToInt(Easing.Apply(m_coinsInitial, (m_coinsInitial + m_coinsEarned), m_timer, STATE_DURATION[(int)m_state], EasingType.LINEAR)));
				m_timer += deltaTime;
				// When nothing was earned, the state ends on its first frame, writing +0 and the
				// unchanged balance.
				if(m_timer >= STATE_DURATION[(int)m_state] || m_coinsEarned <= 0) {
					m_coinsEarnedValue.text = string.Format("+{0:n0}", m_coinsEarned);
					m_coinsTotalValue.text = string.Format("{0:n0}", (m_coinsInitial + m_coinsEarned));
					SetState(State.COINS_EARNED_DELAY);
				}
			break;
			
			case State.COINS_EARNED_DELAY:
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// The flash and its delay run only when coins were earned. Either way, the
					// finished event is raised right before DONE.
					if(m_coinsEarned > 0) {
						SetState(State.COINS_COUNTER_FLASH_ANIMATION);
					}
					else {
						EventManager.RaiseOnStatsScreenAnimationFinished();
						SetState(State.DONE);
					}
				}
			break;
			
			case State.COINS_COUNTER_FLASH_ANIMATION:
				// The 0.5 s flash splits into halves: alpha rises from 0 to 1 over the first 0.25
				// s, then falls from 1 to 0 using the time past the midpoint. At 0.3 s the second
				// half is 0.05 s in.
				if(m_timer < STATE_DURATION[(int)m_state] / 2.0f) {
					m_coinsTotalFlash.alpha = Easing.Apply(0.0f, 1.0f, m_timer, STATE_DURATION[(int)m_state] / 2.0f, EasingType.IN_QUADRATIC);
				}
				else {
					m_coinsTotalFlash.alpha = Easing.Apply(1.0f, 0.0f, m_timer - (STATE_DURATION[(int)m_state] / 2.0f), STATE_DURATION[(int)m_state] / 2.0f, EasingType.OUT_QUADRATIC);					
				}
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Alpha is forced to 0 because the last sample may have stopped short of fully
					// faded.
					m_coinsTotalFlash.alpha = 0.0f;
					SetState(State.COINS_COUNTER_FLASH_DELAY);
				}
			break;
			
			case State.COINS_COUNTER_FLASH_DELAY:
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					EventManager.RaiseOnStatsScreenAnimationFinished();
					SetState(State.DONE);
				}
			break;
				
			case State.UNUSED_OBJECTS_ANIMATION:
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.UNUSED_OBJECTS_DELAY);
				}
			break;
				
			case State.UNUSED_OBJECTS_DELAY:
				m_timer += deltaTime;
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.DONE);
				}
			break;
		};
	}
	
	/// <summary>
	/// A non-empty param marks the first showing after a level ends: world completion is checked,
	/// the profile is updated once and the animation starts. A null or empty param shows the final
	/// layout at once.
	/// </summary>
	public override void Show(string param = null) {
		base.Show(param);
		
		// The Game reference is looked up once and cached for the replay and next buttons.
		if(!m_game) {
			m_game = FindObjectOfType(typeof(Game)) as Game;
		}
		
		Level currentLevel = FindObjectOfType(typeof(Level)) as Level;
		// Without a Level in the scene nothing is read, and the state is left as it was.
		if(!currentLevel) {
			return;
		}
		
		m_stats = currentLevel.stats;
		m_unusedObjectsValue.text = string.Format("{0}: {1}", StringManager.Instance.GetString("MENU_STATS_UNUSED_OBJECTS"), m_stats.unusedGameElements.ToString());
		
		// The balance is read before UpdtaeProfile adds the reward, so it does not yet include
		// this level's coins.
		m_coinsInitial = Profile.Instance.player.coins;
		m_coinsTotalValue.text = string.Format("{0:n0}", m_coinsInitial);
		
		WorldManager worldManager = FindObjectOfType(typeof(WorldManager)) as WorldManager;
		SetLabelText("LevelName", worldManager.GetFormattedLevelName(Application.loadedLevel, StringManager.Instance.GetString("MENU_PAUSE_LEVEL_PREFIX")));
		m_worldCompletedText.text = string.Format(StringManager.Instance.GetString("MENU_STATS_WORLD_COMPLETED_LINE_2"), worldManager.GetWorldIndexForLevel(Application.loadedLevel));
		
		if(param!=null && param.Length > 0) {
			// Order matters here: WasWorldCompleted needs the level entry still UNLOCKED, and
			// UpdtaeProfile changes it to COMPLETED.
			m_showWorldCompleted = WasWorldCompleted();
			UpdtaeProfile();
		}
		else {
			// Shown again (back from the store): the reward is already in the balance.
			m_coinsInitial -= m_coinsEarned;
		}
		SetState(param != null && param.Length > 0 ? State.INITIAL : State.DONE);
			
	}
	
	public override void Hide() {
		base.Hide();
	}
	
	public override void OnClick(GameObject button) {
		base.OnClick(button);

		// Each button sets m_state directly instead of calling SetState. This stops Update's
		// animation without rebuilding the widgets.
		if(button.name=="ReplayButton") {
			m_state = State.DONE;
			m_menuManager.SetScreen("GameScreen");
			m_game.LoadLevel(Application.loadedLevel);
			// The time scale is set back to 1 so the loaded level runs at normal speed.
			Time.timeScale = 1.0f;
		}
		else if(button.name=="MainMenuButton") {
			m_state = State.DONE;
			WorldManager worldManager = FindObjectOfType(typeof(WorldManager)) as WorldManager;
			// A world index below 1 is raised to 1, and {0:00} pads it to two digits, giving
			// screen names such as LevelSelection01.
			m_menuManager.SetScreen(string.Format("LevelSelection{0:00}", Mathf.Max(1, worldManager.GetWorldIndexForLevel(Application.loadedLevel))), string.Empty);
		}
		else if(button.name=="NextButton") {
			m_state = State.DONE;
			// Scene indices from levelCount - 2 upward lead to the main menu instead of a next
			// level. With 12 scenes, that means index 10 and up.
			if(Application.loadedLevel >= Application.levelCount - 2) {
				m_menuManager.SetScreen("MainMenu", string.Empty);
			}
			else {
				m_menuManager.SetScreen("GameScreen");
				m_game.LoadLevel(Application.loadedLevel + 1);
				Time.timeScale = 1.0f;
			}
			
		}
		else if(button.name=="CoinCounterButton") {
			m_state = State.DONE;
			m_menuManager.SetScreen("StoreScreen", "COINS");
			// The store is opened on its coins section, and the event carries this screen object's
			// name.
			EventManager.RaiseOnStoreOpened(gameObject.name);
		}
	}
	
	private void UpdtaeProfile() {
		// Profile entries sit one index below the scene index, so loadedLevel - 1 is this level
		// and loadedLevel is the next one.
		ProfileLevel level = Profile.Instance.levels.GetLevel(Application.loadedLevel - 1);
		// With no profile entry, nothing is earned, saved or unlocked.
		if(level == null) {
			m_coinsEarned = 0;
			return;
		}
		
		// Only improvement pays. With a previous best of 30, collecting 50 now earns 20, while
		// collecting 20 now earns 0.
		m_coinsEarned = Mathf.Max(m_stats.coins - level.coinsAwarded, 0);
		
		Profile.Instance.player.coins += m_coinsEarned;
		EventManager.RaiseOnCoinsAmountChanged(m_coinsEarned);
		
		// A first clear moves UNLOCKED only to COMPLETED. PERFECTED needs a perfect run on a level
		// that is already COMPLETED.
		if(level.state == ProfileLevel.State.COMPLETED && m_stats.perfected) {
			level.state = ProfileLevel.State.PERFECTED;
		}
		else if(level.state == ProfileLevel.State.UNLOCKED) {
			level.state = ProfileLevel.State.COMPLETED;
		}
		// The profile keeps the best detector count and coin total ever reached, never lowering
		// either.
		level.lightDetectorsActivated = Mathf.Max(m_stats.lightDetectorsActivated, level.lightDetectorsActivated);
		level.coinsAwarded = Mathf.Max(m_stats.coins, level.coinsAwarded);
		
		if(Profile.Instance.levels.GetLevel(Application.loadedLevel)!=null) {
			ProfileLevel nextLevel = Profile.Instance.levels.GetLevel(Application.loadedLevel);
			if(nextLevel.state == ProfileLevel.State.LOCKED) {
				nextLevel.state = ProfileLevel.State.UNLOCKED;
			}
		}
		
		// The save runs only after the reward, the state change and the unlock of the next level
		// are all applied.
		Profile.Instance.Save();
	}
	
	
	/// <summary>
	/// Returns true only when the current scene is its world's last level and that level's profile
	/// entry is still UNLOCKED, meaning it is being finished for the first time. A missing
	/// WorldManager or world gives false.
	/// </summary>
	private bool WasWorldCompleted() {
		WorldManager worldManager = FindObjectOfType(typeof(WorldManager)) as WorldManager;
		if(!worldManager) {
			return false;
		}
		
		WorldData world = worldManager.GetWorldForLevel(Application.loadedLevel);
		if(world == null) {
			return false;
		}
		
		if(world.lastLevel != Application.loadedLevel) {
			return false;
		}
		
		if(Profile.Instance.levels.GetLevel(Application.loadedLevel - 1).state != ProfileLevel.State.UNLOCKED) {
			return false;
		}
		
		return true;
	}
	
	private void SetState(State state) {
		// Every transition resets the timer, including re-entering the same state.
		m_timer = 0.0f;
		m_state = state;
		switch(m_state) {
			case State.INITIAL:
				// Restamping the realtime here keeps the first delta from counting the time the
				// screen was hidden.
				m_lastUpdate = Time.realtimeSinceStartup;
				m_animationIndex = 0;
				// All animated widgets start hidden, and each later state reveals its own.
				NGUITools.SetActive(m_worldCompletedContainer, false);
				NGUITools.SetActive(m_coinsAwardedValue.gameObject, false);
				NGUITools.SetActive(m_coinsEarnedValue.gameObject, false);
				NGUITools.SetActive(m_perfect, false);
				NGUITools.SetActive(m_unusedObjectsValue.gameObject, false);
				NGUITools.SetActive(m_coinsTotalFlash.gameObject, false);
				m_coinsTotalFlash.alpha = 0.0f;
				for(int i = 0; i < m_stars.Length; ++i) {
					NGUITools.SetActive(m_stars[i], false);
				}
				
				m_panel.Refresh();
			break;
			
			case State.WORLD_COMPLETED_SHOWING:
				// The banner is put back at its rest position, because an earlier run left it at
				// the top.
				m_worldCompletedContainer.transform.localPosition = new Vector3(m_worldCompletedContainer.transform.localPosition.x, WORLD_COMPLETED_DEFAULT_Y, m_worldCompletedContainer.transform.localPosition.z);
				NGUITools.SetActive(m_worldCompletedContainer, true);
				m_panel.Refresh();
				
				if(m_worldCompleteShowSound) {
					NGUITools.PlaySound(m_worldCompleteShowSound);
				}
			break;
			
			case State.WORLD_COMPLETED_ANIMATION_DOWN:
				 
			break;
			
			case State.WORLD_COMPLETED_ANIMATION_UP:
				// The rise starts exactly at the bottom of the dip, whatever the last DOWN sample
				// was.
				m_worldCompletedContainer.transform.localPosition = new Vector3(m_worldCompletedContainer.transform.localPosition.x, WORLD_COMPLETED_BOTTOM_Y, m_worldCompletedContainer.transform.localPosition.z);
				if(m_worldCompleteHideSound) {
					NGUITools.PlaySound(m_worldCompleteHideSound);
				}
			break;
			
			case State.WORLD_COMPLETED_DELAY:
				NGUITools.SetActive(m_worldCompletedContainer, false);
				m_panel.Refresh();
			break;
			
			case State.STARS_ANIMATION:
				// The star becomes visible already at its large start scale, so the first frame
				// never shows it at rest size.
				m_stars[m_animationIndex].transform.localScale = m_starAnimationInitialScale * STARS_ANIMATION_SCALE_START;
				NGUITools.PlaySound(m_starSounds[m_animationIndex]);
				NGUITools.SetActive(m_stars[m_animationIndex], true);
				m_panel.Refresh();
			break;
			
			case State.STARS_DELAY:
			break;
			
			case State.PERFECT_ANIMATION:
				m_perfect.transform.localScale = m_perfectAnimationInitialScale * PERFECT_ANIMATION_SCALE_START;
				NGUITools.SetActive(m_perfect, true);
				
				NGUITools.PlaySound(m_perfectSound);
				m_panel.Refresh();
			break;
			
			case State.PERFECT_DELAY:
			break;
			
			case State.COINS_ANIMATION:
				// The label is cleared before it is shown, so text from an earlier showing never
				// appears.
				m_coinsAwardedValue.text = string.Empty;
				NGUITools.SetActive(m_coinsAwardedValue.gameObject, true);
				m_panel.Refresh();
			break;
			
			case State.COINS_DELAY:
			break;
			
			case State.COINS_EARNED_ANIMATION:
				m_coinsEarnedValue.text = string.Empty;
				
				NGUITools.SetActive(m_coinsEarnedValue.gameObject, true);
				NGUITools.SetActive(m_coinsTotalFlash.gameObject, true);
				m_coinsTotalFlash.alpha = 0.0f;
				m_panel.Refresh();
			break;
			
			case State.COINS_EARNED_DELAY:
			break;
			
			case State.UNUSED_OBJECTS_ANIMATION:
				NGUITools.SetActive(m_unusedObjectsValue.gameObject, true);
				m_panel.Refresh();
			break;
			
			case State.UNUSED_OBJECTS_DELAY:
			break;
				
			case State.DONE:
				// DONE writes the final value of every widget, serving both as the end of the
				// animation and as the reshow layout. Stars show for indices below
				// lightDetectorsActivated, and the badge shows only when the run was perfected.
				NGUITools.SetActive(m_worldCompletedContainer, false);
				
				m_coinsAwardedValue.text = string.Format("{0:n0}", m_stats.coins);
				m_coinsEarnedValue.text = string.Format("+{0:n0}", m_coinsEarned);
				m_coinsTotalValue.text = string.Format("{0:n0}", (m_coinsInitial + m_coinsEarned));
				
				NGUITools.SetActive(m_coinsAwardedValue.gameObject, true);
				NGUITools.SetActive(m_coinsEarnedValue.gameObject, true);
				NGUITools.SetActive(m_coinsTotalValue.gameObject, true);
				NGUITools.SetActive(m_unusedObjectsValue.gameObject, false);
				NGUITools.SetActive(m_coinsTotalFlash.gameObject, false);
				m_coinsTotalFlash.alpha = 0.0f;
				
				NGUITools.SetActive(m_perfect, m_stats.perfected);
				m_perfect.transform.localScale = m_perfectAnimationInitialScale * PERFECT_ANIMATION_SCALE_END;
				
				for(int i = 0; i < m_stars.Length; ++i) {
					m_stars[i].transform.localScale = m_starAnimationInitialScale * STARS_ANIMATION_SCALE_END;
					NGUITools.SetActive(m_stars[i], i < m_stats.lightDetectorsActivated);
				}
				
				m_panel.Refresh();
			break;
		}
	}
}

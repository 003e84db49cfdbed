/*
 * Runs one level as a graph of its game elements and steps it through a timed state machine:
 * intro, play, then a win or lose outro, then over. Start collects every GameElement as a node and
 * sorts capacitors, bulbs, broken bulbs and detectors into their own lists, adding the energy
 * source as both origin and source. While the game is on, each frame recomputes connectivity and
 * checks the win condition. SetState resets the shared timer and raises the matching EventManager
 * event; entering OVER hands the finished level to its LevelStats.
 */
using UnityEngine;
using System.Collections.Generic;

public class Level : Graph
{
	private enum State
	{
		INITIAL,
		INTRO,
		GAME_ON,
		OUTRO_WIN,
		OUTRO_LOSE,
		OVER
	}
	
	const float INTRO_DURATION = 1.0f;
	const float OUTRO_WIN_DURATION = 3.5f;
	const float OUTRO_LOSE_DURATION = 2.5f;
	const float OUTRO_WIN_ELEMENT_ACTIVATION_DELAY = 0.5f;
	
	public string m_id;
	
	private State m_state;
	private float m_timer;

	private List<GameElement> m_gameElements;
	private List<GameElement> m_lightBulbs;
	private List<GameElement> m_brokenLightBulbs;
	private List<GameElement> m_lightDetectors;
	private BatteryManager m_batteryManager;
	
	LevelStats m_stats;

	public AudioClip m_winSound;

	public void Awake()
	{
		m_state = State.INITIAL;
		m_timer = 0f;

		m_nodes = new List<Node>();
		m_connectedEdges = new HashSet<Edge>();
		m_sources = new List<Node>();
		
		m_gameElements = new List<GameElement>();
		m_lightBulbs = new List<GameElement>();
		m_brokenLightBulbs = new List<GameElement>();
		m_lightDetectors = new List<GameElement>();

		m_stats = new LevelStats();
	}

	public void Start()
	{
		name = Application.loadedLevelName;

		m_gameElements.AddRange((GameElement[]) FindObjectsOfType(typeof(GameElement)));
		m_nodes.Clear();
		foreach (GameElement element in m_gameElements) {
			m_nodes.Add(element);
			switch (element.type) {
				case GameElementType.CAPACITOR:
					m_sources.Add(element);
					break;
				case GameElementType.LIGHT_BULB:
				case GameElementType.HEAVY_LIGHT_BULB:
					m_lightBulbs.Add(element);
					break;
				case GameElementType.BROKEN_LIGHT_BULB:
					m_brokenLightBulbs.Add(element);
					break;
				case GameElementType.LIGHT_DETECTOR:
					m_lightDetectors.Add(element);
					break;
			}
		}

		// The energy source is the origin for the second search in UpdateConnectivity and also
		// feeds power like the capacitors.
		m_origin = FindObjectOfType(typeof(EnergySource)) as EnergySource;
		m_sources.Add(m_origin);
		m_nodes.Add(m_origin);

		m_batteryManager = FindObjectOfType(typeof(BatteryManager)) as BatteryManager;
	}

	public void OnEnable()
	{
		EventManager.OnGameElementActivated += OnGameElementActivated;

		SoundManager.Instance.RegisterEffectSource(audio);
	}

	public void OnDisable()
	{
		EventManager.OnGameElementActivated -= OnGameElementActivated;

		SoundManager.Instance.ReleaseEffectSource(audio);
	}

	public void OnDestroy()
	{
		m_stats.Release();
	}

	public void Reset()
	{
	}

	public void Update()
	{
		switch (m_state) {
			// The first frame moves straight to INTRO, so the level-started event is raised from
			// Update and not from Start.
			case State.INITIAL:
				SetState(State.INTRO);
				break;
			case State.INTRO:
				m_timer += Time.deltaTime;
				if (m_timer >= INTRO_DURATION) {
					SetState(State.GAME_ON);
				}
				break;
			case State.GAME_ON:
				// Only play time counts toward the stats; the intro and outro are excluded.
				m_stats.duration += Time.deltaTime;
				UpdateConnectivity();
				// The win check runs after connectivity, so it sees this frame's powered state.
				if (CheckWin()) {
					SetState(State.OUTRO_WIN);
				}
				break;
			case State.OUTRO_WIN:
				UpdateConnectivity();
				m_timer += Time.deltaTime;
				if (m_timer >= OUTRO_WIN_DURATION) {
					SetState(State.OVER);
				}
				break;
			case State.OUTRO_LOSE:
				UpdateConnectivity();
				m_timer += Time.deltaTime;
				if (m_timer >= OUTRO_LOSE_DURATION) {
					SetState(State.OVER);
				}
				break;
		}
	}
	
	public List<GameElement> gameElements
	{
		get {
			return m_gameElements;
		}
	}
	
	public LevelStats stats
	{
		get {
			return m_stats;
		}
	}

	public string id
	{
		get {
			return m_id;
		}
	}

	private void OnGameElementActivated(GameElement element)
	{
		if (m_state == State.OUTRO_WIN) {
			// Each activation during the win outro pushes its end back by half a second; three
			// activations stretch it from 3.5 to 5.0 seconds.
			m_timer -= OUTRO_WIN_ELEMENT_ACTIVATION_DELAY;
		}
	}

	private bool CheckLose()
	{
		return m_batteryManager != null && m_batteryManager.charge <= 0f;
	}

	private bool CheckWin()
	{
		// Winning needs every broken bulb unpowered and every normal or heavy bulb powered. A
		// level with no bulbs and no powered broken bulbs counts as won at once.
		foreach (GameElement brokenLightBulb in m_brokenLightBulbs) {
			if (brokenLightBulb.powered) {
				return false;
			}
		}
		foreach (GameElement lightBulb in m_lightBulbs) {
			if (!lightBulb.powered) {
				return false;
			}
		}
		return true;
	}

	private void SetState(State state)
	{
		m_state = state;
		// Every transition restarts the timer, so each timed state measures from its own start.
		m_timer = 0f;

		switch (m_state) {
			case State.INITIAL:
				break;
			case State.INTRO:
				// Remembers this scene as the player's last played level as soon as the intro
				// starts.
				Profile.Instance.player.lastPlayedLevel = Application.loadedLevel;
				EventManager.RaiseOnLevelStarted(this);
				break;
			case State.GAME_ON:
				EventManager.RaiseOnLevelIntroEnded(this);
				break;
			case State.OUTRO_WIN:
				if (audio && m_winSound) {
					audio.PlayOneShot(m_winSound);
				}
				EventManager.RaiseOnLevelWon(this);
				break;
			case State.OUTRO_LOSE:
				EventManager.RaiseOnLevelLost(this);
				break;
			case State.OVER:
				m_stats.OnLevelEnded(this);
				EventManager.RaiseOnLevelEnded(this);
				break;
		}
	}
}

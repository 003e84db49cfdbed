/*
 * a movable energy origin node that runs a small power state machine and computes its own graph
 * neighbors. Update keeps a GUI indicator over the source's screen position and drives the timed
 * transitions out of TURNING_ON and LIGHTNING_STORM_ACTIVATED. SetState applies the entry effects
 * of each state: the excluded flag, the indicator sprites, audio and events. EventManager handlers
 * reset the state and mode when a level starts or a storm is armed or disarmed. m_camera is only
 * set by OnLevelStarted, so Update does nothing before a level begins. Neighbors blocked by a
 * fence are replaced by nodes taken from a fixed pool of inactive child objects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent (typeof(AudioSource))]
public class EnergySource : Node
{
	/// <summary>
	/// minimum real time in seconds between two fizzles; calls that come sooner are dropped
	/// </summary>
	private const float FIZZLE_DELAY = 0.5f;
	private const int DUMMY_NODE_NUM = 16;

	/// <summary>
	/// indicator sizes are multiplied by Screen.width, so on a 1000 px wide screen the turning-on
	/// ring starts at scale 200
	/// </summary>
	private const float TURNING_ON_INDICATOR_MAX_RADIUS = 0.2f;
	private const float POWER_ON_INDICATOR_RADIUS = 1.1f;
	private const float WIN_INDICATOR_RADIUS = 0.35f;

	private const float LIGHTNING_STORM_TURN_ON_INDICATOR_MAX_RADIUS = 0.3f;
	private const float LIGHTNING_STORM_ACTIVATION_INDICATOR_MAX_RADIUS = 4.5f;
	private const float LIGHTNING_STORM_TURN_ON_DURATION = 1.0f;
	private const float LIGHTNING_STORM_ACTIVATION_DURATION = 0.75f;

	/// <summary>
	/// used both as the overlap sphere radius and as the cap on every line-of-sight raycast
	/// </summary>
	public float m_radius = 5.0f;
	public float m_turnOnDuration = 0.5f;
	public AudioClip m_turningOnSound;
	public AudioClip m_turningOnLightningStormSound;
	public AudioClip m_fizzleSound;
	public GameObject m_fizzleEffectPrefab;

	public enum Mode
	{
		NORMAL,
		LIGHTNING_STORM
	}

	public enum State
	{
		INITIAL,
		POWER_OFF,
		TURNING_ON,
		POWER_ON,
		LIGHTNING_STORM_ACTIVATED,
		WIN
	}

	/// <summary>
	/// starts as INITIAL, and the first Update with a camera moves it to POWER_OFF
	/// </summary>
	private State m_state;
	private Mode m_mode;
	/// <summary>
	/// reset to zero on entering TURNING_ON and LIGHTNING_STORM_ACTIVATED, then advanced by
	/// Time.deltaTime in those states
	/// </summary>
	private float m_timer;

	private Camera m_camera;
	private Camera m_GUICamera;
	private Transform m_container;
	private Transform m_powerOnCursor;
	private UISprite m_turningOnCursor;
	private UISprite m_lightningStormShockwave;

	private ParticleSystem m_fizzleEffect;

	private int m_gameElementsLogicalLayer;
	private int m_faradayFenceLayer;
	private Vector2 m_screenPos;
	/// <summary>
	/// built once in Awake from the pose at that time; MoveToScreenPositon projects onto it and
	/// then keeps the current height
	/// </summary>
	private Plane m_movementPlane;
	private Transform m_lightningTarget;

	private float m_lastFizzleTimestamp;

	/// <summary>
	/// a slot whose game object is active is in use; FindNeighbors frees every slot at its start
	/// </summary>
	private Node[] m_dummyNodes;

	private LightningStormManager m_lightningStormManager;

	public void Awake()
	{
		// the source is excluded until it reaches POWER_ON, which is the only place the flag is
		// cleared
		m_origin = true;
		m_excluded = true;
		m_gameElementsLogicalLayer = LayerMask.NameToLayer("GameElementsLogical");
		m_faradayFenceLayer = LayerMask.NameToLayer("FaradayFences");
		m_movementPlane = new Plane(transform.up, transform.position);
		m_dummyNodes = new Node[DUMMY_NODE_NUM];

		for (int i = 0; i < DUMMY_NODE_NUM; i++)
		{
			// each dummy sits at the source's local origin and stays inactive until GetDummyNode
			// hands it out
			GameObject gameObject = new GameObject("DummyNode");
			gameObject.transform.parent = transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.SetActive(false);
			m_dummyNodes[i] = gameObject.AddComponent<Node>();
		}

		// falls back first to a child named target, then to this transform, so the property below
		// never returns null here
		if (m_lightningTarget == null)
		{
			m_lightningTarget = Utils.FindTransform(transform, "target", true);
		}

		if (m_lightningTarget == null)
		{
			m_lightningTarget = transform;
		}
	}

	public void Start()
	{
		// without a MenuManager the UI references stay null, and every later use of them checks
		// for that
		MenuManager menuManager = FindObjectOfType(typeof(MenuManager)) as MenuManager;

		if (menuManager == null)
		{
			return;
		}

		MenuScreen gameScreen = menuManager.GetScreen("GameScreen");
		m_container = gameScreen.transform.FindChild("EnergySource");
		m_powerOnCursor = m_container.FindChild("PowerOn");
		m_turningOnCursor = m_container.FindChild("TurningOn").gameObject.GetComponent<UISprite>();
		m_lightningStormShockwave = m_container.FindChild("LightningStormShockwave").gameObject.GetComponent<UISprite>();
		m_GUICamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("UI"));

		if (m_fizzleEffectPrefab)
		{
			// the fizzle effect lives under this object and is stopped until Fizzle plays it
			GameObject gameObject = Instantiate(m_fizzleEffectPrefab) as GameObject;

			gameObject.transform.parent = transform;
			m_fizzleEffect = gameObject.GetComponentInChildren<ParticleSystem>();
			m_fizzleEffect.Stop();
		}
	}

	public void OnEnable()
	{
		EventManager.OnLevelStarted += new EventManager.LevelStartedEventHandler(OnLevelStarted);
		EventManager.OnLightningStormArmed += new EventManager.LightningStormArmedEventHandler(OnLightningStormArmed);
		EventManager.OnLightningStormDisarmed += new EventManager.LightningStormDisarmedEventHandler(OnLightningStormDisarmed);
		EventManager.OnMenuScreenShown += new EventManager.MenuScreenShownEventHandler(OnMenuScreenShown);
		// these subscriptions are paired with the removals in OnDisable, which also run on each
		// POWER_OFF toggle
		SoundManager.Instance.RegisterEffectSource(audio);
	}

	public void OnDisable()
	{
		EventManager.OnLevelStarted -= new EventManager.LevelStartedEventHandler(OnLevelStarted);
		EventManager.OnLightningStormArmed -= new EventManager.LightningStormArmedEventHandler(OnLightningStormArmed);
		EventManager.OnLightningStormDisarmed -= new EventManager.LightningStormDisarmedEventHandler(OnLightningStormDisarmed);
		EventManager.OnMenuScreenShown -= new EventManager.MenuScreenShownEventHandler(OnMenuScreenShown);
		SoundManager.Instance.ReleaseEffectSource(audio);
	}

	public void Update()
	{
		// nothing happens while the game is paused or before OnLevelStarted has set the camera
		if (Time.timeScale <= 0.0f || m_camera == null)
		{
			return;
		}

		if (m_container && m_GUICamera)
		{
			// world position to screen, then into GUI camera space; dividing by the GUI camera
			// parent's scale turns that into the container's local units
			m_screenPos = m_camera.WorldToScreenPoint(transform.position);
			Vector3 position = m_GUICamera.ScreenToWorldPoint(m_screenPos);
			position.x /= m_GUICamera.transform.parent.localScale.x;
			position.y /= m_GUICamera.transform.parent.localScale.y;
			m_container.localPosition = position;
		}

		switch (m_state)
		{
			case State.INITIAL:
			{
				SetState(State.POWER_OFF);
				break;
			}

			case State.POWER_OFF:
			{
				break;
			}

			case State.TURNING_ON:
			{
				m_timer += Time.deltaTime;

				// normal power up
				if (m_mode == Mode.NORMAL)
				{
					if (m_turningOnCursor)
					{
						// the ring shrinks from Screen.width * 0.2 to 0 while the alpha rises from
						// 0 to 1; with the default 0.5 s, a 1000 px screen goes from 200 to 0 in
						// half a second
						m_turningOnCursor.transform.localScale =
							Vector3.one * Easing.Apply(Screen.width * TURNING_ON_INDICATOR_MAX_RADIUS, 0.0f,
							                           m_timer, m_turnOnDuration, EasingType.IN_CUBIC);
						m_turningOnCursor.alpha = Easing.Apply(0.0f, 1.0f, m_timer, m_turnOnDuration, EasingType.IN_QUADRATIC);
					}

					if (m_timer >= m_turnOnDuration)
					{
						SetState(State.POWER_ON);
					}
				}
				// turning on a lightning storm
				else
				{
					if (m_turningOnCursor)
					{
						m_turningOnCursor.transform.localScale =
							Vector3.one * Easing.Apply(Screen.width * LIGHTNING_STORM_TURN_ON_INDICATOR_MAX_RADIUS, 0.0f,
							                           m_timer, LIGHTNING_STORM_TURN_ON_DURATION, EasingType.IN_CUBIC);
						m_turningOnCursor.alpha = Easing.Apply(0.0f, 1.0f, m_timer, LIGHTNING_STORM_TURN_ON_DURATION, EasingType.IN_QUADRATIC);
					}

					// storm mode uses a fixed 1 second, then hands over to the storm manager found
					// in OnLevelStarted
					if (m_timer >= LIGHTNING_STORM_TURN_ON_DURATION)
					{
						SetState(State.LIGHTNING_STORM_ACTIVATED);
						m_lightningStormManager.Activate();
					}
				}

				break;
			}

			case State.POWER_ON:
			{
				break;
			}

			case State.LIGHTNING_STORM_ACTIVATED:
			{
				m_timer += Time.deltaTime;

				// the shockwave grows linearly to Screen.width * 4.5 while fading; after 0.75 s it
				// keeps its last values and the state holds until some other call changes it
				if (m_timer <= LIGHTNING_STORM_ACTIVATION_DURATION)
				{
					if (m_lightningStormShockwave)
					{
						m_lightningStormShockwave.transform.localScale =
							Vector3.one * Easing.Apply(0.0f, Screen.width * LIGHTNING_STORM_ACTIVATION_INDICATOR_MAX_RADIUS,
													   m_timer, LIGHTNING_STORM_ACTIVATION_DURATION, EasingType.LINEAR);
						m_lightningStormShockwave.alpha = Easing.Apply(1.0f, 0.0f, m_timer, LIGHTNING_STORM_ACTIVATION_DURATION, EasingType.OUT_QUADRATIC);
					}
				}

				break;
			}

			case State.WIN:
			{
				break;
			}
		}
	}

	/// <summary>
	/// rebuilds m_neighbors on each call; exclusive nodes with a clear line win, and if any exists
	/// only the exclusive pass is returned
	/// </summary>
	public override List<Node> FindNeighbors(Graph graph) 
	{
		m_neighbors.Clear();

		for (int i = 0; i < DUMMY_NODE_NUM; i++)
		{
			// releases all dummy nodes from the previous call before new fence hits claim them
			m_dummyNodes[i].gameObject.SetActive(false);
		}

		List<Node> allNodesInRange = new List<Node>(graph.nodes.Count);
		// collects the Node of every collider on the logical layer within m_radius
		Collider[] nearbyColliders = Physics.OverlapSphere(position, m_radius, 1 << m_gameElementsLogicalLayer);

		foreach (Collider collider in nearbyColliders)
		{
			allNodesInRange.Add(collider.gameObject.GetComponent<Node>());
		}

		bool exclusivesFound = false;

		// first execute a search on exclusive neighbors
		foreach (Node node in allNodesInRange)
		{
			// ignore itself
			// ignore excluded nodes
			// ignore non exclusive nodes
			if (node.id == id || node.excluded || !node.exclusive || ignoredNodes.Contains(node))
			{
				continue;
			}

			RaycastHit hitInfo;

			// the ray length is the smaller of the radius and the distance, so a fence beyond the
			// node doesn't block it; a blocked node is replaced by a dummy at the fence hit point
			if (Physics.Raycast(position, node.position - position, out hitInfo, Mathf.Min(m_radius, (node.position - position).magnitude), 1 << m_faradayFenceLayer))
			{
				m_neighbors.Add(GetDummyNode(hitInfo.point));
			}
			else
			{
				m_neighbors.Add(node);
				exclusivesFound = true;
			}
		}

		// dummies added for blocked exclusives stay in the list even when the normal pass below
		// runs
		if (exclusivesFound)
		{
			return m_neighbors;
		}

		// then, when no exclusives are found proceed with a normal discovery
		foreach (Node node in allNodesInRange)
		{
			// ignore itself
			// ignore excluded nodes
			if (node.id == id || node.excluded || node.exclusive)
			{
				continue;
			}

			RaycastHit hitInfo;
			
			// the same fence test for non-exclusive nodes; a hit adds a dummy at the hit point
			// instead of the node
			if (!Physics.Raycast(position, node.position - position, out hitInfo, Mathf.Min(m_radius, (node.position - position).magnitude), 1 << m_faradayFenceLayer))
			{
				m_neighbors.Add(node);
			}
			else if (hitInfo.collider.gameObject.layer == m_faradayFenceLayer)
			{
				m_neighbors.Add(GetDummyNode(hitInfo.point));
			}
		}
		
		return m_neighbors;
	}

	/// <summary>
	/// casts a ray from Camera.main through the screen point onto the movement plane and moves the
	/// source to that point at its current height; it returns true in every case
	/// </summary>
	public bool MoveToScreenPositon(Vector2 screenPos)
	{
		m_screenPos = screenPos;
		Vector3 mousePosition = new Vector3(screenPos.x, screenPos.y);
		float raycastDistance;
		Ray mousePositionRay = Camera.main.ScreenPointToRay(mousePosition);
		m_movementPlane.Raycast(mousePositionRay, out raycastDistance);
		Vector3 hitPoint = mousePositionRay.GetPoint(raycastDistance);
		hitPoint.y = transform.position.y;
		transform.position = hitPoint;

		return true;
	}

	public bool powered
	{
		// true only in POWER_ON, not while turning on, in a storm or after a win
		get { return m_state == State.POWER_ON; }
	}

	public override Transform lightningTarget
	{
		get { return m_lightningTarget == null ? transform : m_lightningTarget; }
	}
	
	public void Activate()
	{
		// restarts the turn-on from any state, resetting the timer and replaying the sound
		SetState(State.TURNING_ON);
	}

	public void Deactivate()
	{
		// ignored while a storm is activated; otherwise the source powers off and announces it
		if (m_state != State.LIGHTNING_STORM_ACTIVATED)
		{
			SetState(State.POWER_OFF);
			EventManager.RaiseOnEnergySourceDeactivated(this);
		}
	}

	public void Fizzle()
	{
		// throttled on real time so it still works at timeScale 0; a second call 0.3 s after the
		// first returns with no effect
		if (Time.realtimeSinceStartup - m_lastFizzleTimestamp < FIZZLE_DELAY)
		{
			return;
		}

		m_lastFizzleTimestamp = Time.realtimeSinceStartup;

		// the sound is skipped when the effects volume is zero
		if (m_fizzleSound && SoundManager.Instance.effectsVolume > 0.0f)
		{
			AudioSource.PlayClipAtPoint(m_fizzleSound, transform.position);
		}

		if (m_fizzleEffect)
		{
			m_fizzleEffect.gameObject.SetActive(true);
			m_fizzleEffect.Clear();
			m_fizzleEffect.Play();
		}

		SetState(State.POWER_OFF);
		EventManager.RaiseOnEnergySourceFizzle(this);
	}

	public void OnWin()
	{
		// a win leaves the source alone in storm mode
		if (m_mode != Mode.LIGHTNING_STORM)
		{
			SetState(State.WIN);
		}
	}

	public Mode mode
	{
		get { return m_mode; }
	}

	/// <summary>
	/// storm mode has no neighbors; otherwise the node must be within m_radius, and with
	/// checkLineOfSight the first logical-layer hit along the ray must be that same node
	/// </summary>
	private bool IsNeighbor(Node node, bool checkLineOfSight)
	{
		if (m_mode == Mode.LIGHTNING_STORM)
		{
			return false;
		}

		if (Vector3.Distance(node.position, position) <= m_radius)
		{
			if (checkLineOfSight)
			{
				RaycastHit hitInfo;
				
				if (Physics.Raycast(position, node.position - position, out hitInfo, m_radius, 1 << m_gameElementsLogicalLayer))
				{
					return (hitInfo.collider.gameObject.GetComponent<Node>().id == node.id);
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// hands out the first free pool slot, moved to the given point at height 1.0; returns null
	/// once all 16 are in use
	/// </summary>
	private Node GetDummyNode(Vector3 position)
	{
		for (int i = 0; i < DUMMY_NODE_NUM; i++)
		{
			if (!m_dummyNodes[i].gameObject.activeSelf)
			{
				m_dummyNodes[i].gameObject.SetActive(true);
				position.y = 1.0f;
				m_dummyNodes[i].transform.position = position;
				return m_dummyNodes[i];
			}
		}

		return null;
	}

	private void OnLevelStarted(Level level)
	{
		// setting the camera is what enables Update
		m_camera = Camera.main;

		if (m_powerOnCursor)
		{
			m_powerOnCursor.transform.localScale = Vector3.one * POWER_ON_INDICATOR_RADIUS;
		}

		// each level start looks up the storm manager again and goes back to normal mode, powered
		// off
		m_lightningStormManager = FindObjectOfType(typeof(LightningStormManager)) as LightningStormManager;
		m_mode = Mode.NORMAL;
		SetState(State.POWER_OFF);
	}

	private void OnLightningStormArmed(LightningStormManager lightningStormManager)
	{
		SetState(State.POWER_OFF);
		m_mode = Mode.LIGHTNING_STORM;
	}

	private void OnLightningStormDisarmed(LightningStormManager lightningStormManager)
	{
		SetState(State.POWER_OFF);
		m_mode = Mode.NORMAL;
	}
	
	private void OnMenuScreenShown(MenuScreen screen)
	{
		// returning to the game screen always powers the source off
		if (screen.name == "GameScreen")
		{
			SetState(State.POWER_OFF);
		}
	}
	
	/// <summary>
	/// applies the entry effects of the new state; it has no guard against re-entering the current
	/// state
	/// </summary>
	private void SetState(State state)
	{
		m_state = state;

		switch (m_state)
		{
			case State.INITIAL:
			{
				break;
			}

			case State.POWER_OFF:
			{
				m_excluded = true;
				// toggling the object off and on makes Unity call OnDisable and OnEnable, which
				// re-registers the event handlers and the audio source
				gameObject.SetActive(false);
				gameObject.SetActive(true);

				if (m_fizzleEffect)
				{
					m_fizzleEffect.gameObject.SetActive(true);
				}

				audio.Stop();

				// the indicators are only touched when all three were found in Start
				if (m_powerOnCursor && m_turningOnCursor && m_lightningStormShockwave)
				{
					NGUITools.SetActive(m_powerOnCursor.gameObject, false);
					NGUITools.SetActive(m_turningOnCursor.gameObject, false);
					NGUITools.SetActive(m_lightningStormShockwave.gameObject, false);

					m_turningOnCursor.alpha = 0.0f;
					m_lightningStormShockwave.alpha = 0.0f;
				}

				break;
			}

			case State.TURNING_ON:
			{
				m_timer = 0.0f;
				// the clip depends on the mode and only plays while the game is not paused
				audio.clip = m_mode == Mode.NORMAL ? m_turningOnSound : m_turningOnLightningStormSound;

				if (audio.clip != null && Time.timeScale > 0.0f)
				{
					audio.Play();
				}

				if (m_powerOnCursor && m_turningOnCursor && m_lightningStormShockwave)
				{
					NGUITools.SetActive(m_powerOnCursor.gameObject, false);
					NGUITools.SetActive(m_turningOnCursor.gameObject, true);
					NGUITools.SetActive(m_lightningStormShockwave.gameObject, false);

					// starting at zero scale keeps the ring from showing until Update sizes it
					m_turningOnCursor.transform.localScale = Vector3.zero;
				}

				break;
			}

			case State.POWER_ON:
			{
				// the source takes part in the graph only from here on
				m_excluded = false;

				if (m_powerOnCursor && m_turningOnCursor && m_lightningStormShockwave)
				{
					NGUITools.SetActive(m_powerOnCursor.gameObject, true);
					NGUITools.SetActive(m_turningOnCursor.gameObject, false);
					NGUITools.SetActive(m_lightningStormShockwave.gameObject, false);
				}

				EventManager.RaiseOnEnergySourceActivated(this);
				break;
			}

			case State.LIGHTNING_STORM_ACTIVATED:
			{
				m_timer = 0.0f;

				if (m_powerOnCursor && m_turningOnCursor && m_lightningStormShockwave)
				{
					NGUITools.SetActive(m_powerOnCursor.gameObject, false);
					NGUITools.SetActive(m_turningOnCursor.gameObject, false);
					NGUITools.SetActive(m_lightningStormShockwave.gameObject, true);
				}
				break;
			}

			case State.WIN:
			{
				// the win state hides the turning-on ring and the shockwave by alpha and shrinks
				// the power-on cursor to 0.35; m_excluded keeps the value it had before
				if (m_powerOnCursor && m_turningOnCursor && m_lightningStormShockwave)
				{
					m_turningOnCursor.alpha = 0.0f;
					m_lightningStormShockwave.alpha = 0.0f;
					m_powerOnCursor.transform.localScale = Vector3.one * WIN_INDICATOR_RADIUS;
				}

				break;
			}
		}
	}
}

using UnityEngine;
using System.Collections.Generic;

// manager class that handles the state and logic related to the lightning storm system
// when activated, the light bulbs of the level are added to the graph as extra nodes and sources.
// every activation spends one storm from the player's stock.
[RequireComponent (typeof(AudioSource))]
public class LightningStormManager : MonoBehaviour
{
	// some constants that define where the lightning storm nodes are placed
	private const float LIGHTNING_ORIGIN_Y = 60.0f;
	/// <summary>
	/// The heavy bulb radius feeds no shown code path.
	/// </summary>
	private const float HEAVY_LIGHT_BULB_RADIUS = 2.0f;

	public AudioClip m_armedSound;
	public AudioClip m_activationSound;

	// the state in which the system may be
	private enum State
	{
		BLOCKED,
		READY,
		ARMED
	}

	private State m_state;
	private Level m_level;
	private List<Node> m_nodes = new List<Node>();

	public void Awake()
	{
	}

	public void Start()
	{
	}

	public void OnEnable()
	{
		SoundManager.Instance.RegisterEffectSource(audio);
		EventManager.OnLevelLoadingStarted += new EventManager.LevelLoadingStartedEventHandler(OnLevelLoadingStarted);
		EventManager.OnLevelStarted += new EventManager.LevelStartedEventHandler(OnLevelStarted);
		EventManager.OnLevelIntroEnded += new EventManager.LevelIntroEndedEventHandler(OnLevelIntroEnded);
		EventManager.OnLevelWon += new EventManager.LevelWonEventHandler(OnLevelWon);
		EventManager.OnGamePaused += new EventManager.GamePausedEventHandler(OnGamePaused);
		EventManager.OnGameResumed += new EventManager.GameResumedEventHandler(OnGameResumed);
	}
	
	public void OnDisable()
	{
		SoundManager.Instance.ReleaseEffectSource(audio);
		EventManager.OnLevelLoadingStarted -= new EventManager.LevelLoadingStartedEventHandler(OnLevelLoadingStarted);
		EventManager.OnLevelStarted -= new EventManager.LevelStartedEventHandler(OnLevelStarted);
		EventManager.OnLevelIntroEnded -= new EventManager.LevelIntroEndedEventHandler(OnLevelIntroEnded);
		EventManager.OnLevelWon -= new EventManager.LevelWonEventHandler(OnLevelWon);
		EventManager.OnGamePaused -= new EventManager.GamePausedEventHandler(OnGamePaused);
		EventManager.OnGameResumed -= new EventManager.GameResumedEventHandler(OnGameResumed);
	}

	public void Update()
	{
	}

	public void AddStorms(int num)
	{
		Profile.Instance.lightningStorms.count += num;
	}

	// play activation sound and adds the new nodes
	public void Activate()
	{
		// Both stock and the armed state are required; the stock is checked again because it may
		// have changed since arming.
		if (Profile.Instance.lightningStorms.count <= 0 || m_state != State.ARMED)
		{
			return;
		}

		Profile.Instance.lightningStorms.count--;
		// BLOCKED after activation means one storm per level; only OnLevelIntroEnded sets READY
		// again.
		m_state = State.BLOCKED;

		// The storm nodes become both graph nodes and sources, so every bulb is powered from above
		// at once.
		m_level.AddNodes(m_nodes);
		m_level.AddSources(m_nodes);
		audio.Stop();

		if (m_activationSound)
		{
			audio.clip = m_activationSound;
			audio.loop = false;
			audio.Play();
		}

		EventManager.RaiseOnLightningStormActivated(this);
	}

	public void Arm()
	{
		if (m_state == State.READY && Profile.Instance.lightningStorms.count > 0)
		{
			m_state = State.ARMED;
			
			if (m_armedSound)
			{
				audio.clip = m_armedSound;
				audio.loop = true;
				audio.Play();
			}

			EventManager.RaiseOnLightningStormArmed(this);
		}
	}
	
	public void Disarm()
	{
		if (m_state == State.ARMED)
		{
			m_state = State.READY;
			audio.Stop();
			EventManager.RaiseOnLightningStormDisarmed(this);
		}
	}

	private void OnLevelLoadingStarted(int index)
	{
		audio.Stop();
	}

	// when the level starts, the previous storm nodes are destroyed and a new node is created
	// above each light bulb of the level
	private void OnLevelStarted(Level level)
	{
		// Arming stays blocked until the intro ends.
		m_state = State.BLOCKED;
		m_level = level;
		audio.Stop();

		// Storm nodes from the previous level are children of this manager and would otherwise
		// survive the level change.
		foreach (Node node in m_nodes)
		{
			Destroy(node.gameObject);
		}

		m_nodes.Clear();

		// Every GameElement in the scene is scanned, so bulbs loaded later in the level get no
		// storm node.
		GameElement[] gameElements = FindObjectsOfType(typeof(GameElement)) as GameElement[];

		foreach (GameElement gameElement in gameElements)
		{
			switch(gameElement.type)
			{
				// add node for each light bulb
				case GameElementType.LIGHT_BULB:
				case GameElementType.HEAVY_LIGHT_BULB:
				{
					AddNode(gameElement);
					break;
				}
			}
		}
	}

	// avoid arming the lightning storm before the intro is done
	private void OnLevelIntroEnded(Level level)
	{
		m_state = State.READY;
	}

	// the armed sound is stopped when the game is paused
	// and restarted when it resumes.
	private void OnGamePaused()
	{
		audio.Stop();
	}

	private void OnGameResumed()
	{
		// Only the looping armed sound is resumed; a one-shot activation sound stopped by pausing
		// stays stopped.
		if (m_state == State.ARMED && m_armedSound)
		{
			audio.clip = m_armedSound;
			audio.loop = true;
			audio.Play();
		}
	}
	
	private void OnLevelWon(Level level)
	{
		m_state = State.BLOCKED;
	}

	// manage the nodes used to render and activate the chain effect
	private void AddNode(GameElement target, float radius = 0.0f, float angle = 0.0f)
	{
		GameObject gameObject = new GameObject(target.name);
		Node node = gameObject.AddComponent<Node>();
		node.Reset();
		node.neighbors.Add(target);
		// With the default radius and angle the node sits straight above the target, e.g. a bulb
		// at (2, 0, 5) gets a node at (2, 60, 5).
		node.transform.position = new Vector3(target.position.x + Mathf.Sin(angle*Mathf.Deg2Rad)*radius, 
		                                      target.position.y + LIGHTNING_ORIGIN_Y, 
		                                      target.position.z + Mathf.Cos(angle*Mathf.Deg2Rad)*radius);
		node.transform.parent = transform;
		node.value = 3;
		target.value = 3;
		// Grouping ties the storm node to its bulb so the two are treated as one when the chain is
		// resolved.
		node.groupedNodes.Add(target);
		m_nodes.Add(node);
	}
}

/*
 * Drives a placeable circuit piece through a per-frame state machine: it powers on and off from
 * its graph degree, and when grabbed it lifts, floats toward a screen-space target under physics,
 * then drops back onto a floor-only spot. Update advances the shared timer and checks transitions,
 * and SetState applies each state's entry effects: layers, rigidbody mode, sounds, animations and
 * events. FixedUpdate steers the body while it floats. FindNeighbors gives the graph the nodes
 * inside m_radius, using pooled dummy nodes where a fence blocks the line. Reset returns the piece
 * to its start pose and INITIAL, and the level events stop audio or move powered pieces into WIN.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof(AudioSource))]
public class GameElement : Node
{
	public enum State
	{
		INITIAL = 0,
		POWER_OFF,
		TURNING_ON,
		POWER_ON,
		TURNING_OFF,
		WIN,
		GRABBED,
		FLOATING,
		RELEASED,
		RESTORING_TO_VALID
	}

	/// <summary>
	/// Minimum seconds between two grab-error sounds when an immobile element is clicked
	/// repeatedly.
	/// </summary>
	protected const float GRAB_ERROR_SOUND_DELAY = 1.5f;
	/// <summary>
	/// GRAB_DURATION is the lift time, and because RELEASED counts m_timer back down, it is also
	/// the drop time.
	/// </summary>
	protected const float GRAB_DURATION = 0.15f;
	protected const float FLOAT_HEIGHT = 2.5f;
	protected const float RESTORE_TO_VALID_DURATION = 0.25f;

	protected const float FLOAT_MOVEMENT_THRESHOLD = 0.01f;
	protected const float FLOAT_MOVEMENT_FACTOR = 1000.0f;
	protected const float FLOAT_MOVEMENT_VELOCITY_MAX = 60.0f;

	/// <summary>
	/// Size of the dummy node pool, so one FindNeighbors call can mark at most this many fence
	/// crossings.
	/// </summary>
	protected const int DUMMY_NODE_NUM = 16;

	public bool m_mobile;
	public float m_radius;
	public float m_turnOnDuration;
	public float m_turnOffDuration;
	public Transform m_lightningTarget;
	public bool m_requiresCursorConnection;
	public bool m_disconnectOnWin;

	public AudioClip m_turnOnSound;
	public AudioClip m_powerOnSound;
	public AudioClip m_turnOffSound;
	public AudioClip m_grabSound;
	public AudioClip m_releaseSound;
	public AudioClip m_grabErrorSound;

	public GameObject[] m_winEffects;

	/// <summary>
	/// m_state changes only through SetState, so every transition runs its entry effects.
	/// </summary>
	protected State m_state;
	/// <summary>
	/// Shared timer: reset on most state entries, counted up in TURNING_ON, TURNING_OFF and
	/// GRABBED, and counted down in RELEASED.
	/// </summary>
	protected float m_timer;
	protected float m_restoreTimer;
	protected Vector3 m_initialPosition;
	protected Quaternion m_initialRotation;
	/// <summary>
	/// Last position where all five floor probes hit the floor; RESTORING_TO_VALID slides back to
	/// it.
	/// </summary>
	protected Vector3 m_lastValidPosition;
	protected Vector3 m_releasePosition;
	
	protected int m_gameElementsLogicalLayer;
	protected int m_gameElementsVisualLayer;
	protected int m_gameElementsFloatingLayer;
	protected int m_floorLayer;
	protected int m_faradayFenceLayer;

	protected Animation[] m_animations;

	protected Plane m_movementPlane;
	protected float m_colliderRadius;
	protected Collider m_visualCollider;
	/// <summary>
	/// Point on the movement plane that FixedUpdate steers the floating body toward;
	/// MoveToScreenPositon sets it.
	/// </summary>
	protected Vector3 m_movementTarget;
	protected Vector3 m_movementPreviousPosition;
	
	protected float m_grabErrorSoundTimestamp;

	/// <summary>
	/// Pool of child nodes where inactive means free and active means in use by the current
	/// FindNeighbors result.
	/// </summary>
	protected Node[] m_dummyNodes;
	
	protected Transform m_shadow;
	protected bool m_shadowEnabled;

	public GameElementType m_type = GameElementType.NONE;
	/// <summary>
	/// Graph degree the element needs before it can start turning on.
	/// </summary>
	public int m_powerThreshold = 1;
	public bool m_unusedBonus = true;


	public virtual void Awake ()
	{
		// The start pose is saved so Reset can restore it and the lift and drop curves can measure
		// height from m_initialPosition.y.
		m_initialPosition = transform.position;
		m_initialRotation = transform.rotation;
		
		m_gameElementsLogicalLayer = LayerMask.NameToLayer ("GameElementsLogical");
		m_gameElementsVisualLayer = LayerMask.NameToLayer ("GameElementsVisual");
		m_gameElementsFloatingLayer = LayerMask.NameToLayer ("GameElementFloating");
		m_floorLayer = LayerMask.NameToLayer ("Floor");
		m_faradayFenceLayer = LayerMask.NameToLayer ("FaradayFences");
		
		m_animations = GetComponentsInChildren<Animation> ();
		// The drag plane is fixed here, through the start position with the element's up as its
		// normal.
		m_movementPlane = new Plane (transform.up, transform.position);
		
		GameObject collider = Utils.FindGameObject (transform, "VisualCollider", true);
		m_visualCollider = collider? collider.collider: null;
		// The magnitude of the extents is half the bounds diagonal; without a child named
		// VisualCollider both fields stay null or zero.
		m_colliderRadius = collider? collider.collider.bounds.extents.magnitude: 0.0f;

		m_dummyNodes = new Node[DUMMY_NODE_NUM];
		
		// Each dummy starts inactive, which GetDummyNode reads as free.
		for (int i = 0; i < DUMMY_NODE_NUM; i++)
		{
			GameObject go		= new GameObject ("DummyNode");
			go.transform.parent	= transform;
			
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			
			go.SetActive(false);
			
			m_dummyNodes[i] = go.AddComponent <Node> ();
		}

		// The target falls back from the inspector value to a child named "target", then to this
		// transform.
		if (m_lightningTarget == null)
		{
			m_lightningTarget = Utils.FindTransform (transform, "target", true);
		}

		if (m_lightningTarget == null)
		{
			m_lightningTarget = transform;
		}
		
		// The first of three child names that exists becomes the shadow, and it stays hidden
		// unless m_shadowEnabled is set.
		m_shadow = transform.FindChild ("Shadow");
		
		if (m_shadow == null)
		{
			m_shadow = transform.FindChild ("ObjectShadows");
		}
		
		if (m_shadow == null)
		{
			m_shadow = transform.FindChild ("Shadows");
		}
		
		if (m_shadow && !m_shadowEnabled)
		{
			m_shadow.gameObject.SetActive (false);
		}
	}
	
	public override void Reset ()
	{
		base.Reset ();
		
		// Back to INITIAL, so the next Update re-enters POWER_OFF and its entry effects run again.
		m_timer = 0.0f;
		m_state = State.INITIAL;
		
		transform.position = m_initialPosition;
		transform.rotation = m_initialRotation;
		
		if (m_shadow && !m_shadowEnabled)
		{
			m_shadow.gameObject.SetActive (false);
		}
	}

	public virtual void OnEnable ()
	{
		// Paired with OnDisable, which stops the source, releases it and removes the same
		// handlers.
		SoundManager.Instance.RegisterEffectSource (audio);
		
		EventManager.OnLevelWon += new EventManager.LevelWonEventHandler (OnLevelWon);
		EventManager.OnLevelEnded += new EventManager.LevelEndedEventHandler (OnLevelEnded);
	}

	public virtual void OnDisable ()
	{
		audio.Stop ();
		
		SoundManager.Instance.ReleaseEffectSource (audio);
		
		EventManager.OnLevelWon -= new EventManager.LevelWonEventHandler (OnLevelWon);
		EventManager.OnLevelEnded -= new EventManager.LevelEndedEventHandler (OnLevelEnded);
	}
	
	public virtual void OnDrawGizmos ()
	{
		// Editor view of the five floor probes used while floating: a probe is green when its
		// downward ray first hits floor or one of this element's own children, and red otherwise,
		// including when it hits nothing.
		if (collider != null && m_state == State.FLOATING)
		{
			Vector3 point = Vector3.zero;
			RaycastHit hit;
			
			for (int i = 0; i < 5; i++)
			{
				point.y = collider.bounds.min.y;
				
				switch (i)
				{
				case 0:
					point.x = (collider.bounds.min.x + collider.bounds.max.x) / 2.0f;
					point.z = collider.bounds.min.z;
					break;
				case 1:
					point.x = collider.bounds.min.x;
					point.z = (collider.bounds.min.z + collider.bounds.max.z) / 2.0f;
					break;
				case 2:
					point.x = (collider.bounds.min.x + collider.bounds.max.x) / 2.0f;
					point.z = collider.bounds.max.z;
					break;
				case 3:
					point.x = collider.bounds.max.x;
					point.z = (collider.bounds.min.z + collider.bounds.max.z) / 2.0f;
					break;
				case 4:
					point.x = (collider.bounds.min.x + collider.bounds.max.x) / 2.0f;
					point.z = (collider.bounds.min.z + collider.bounds.max.z) / 2.0f;
					break;
				}

				Gizmos.color = Color.green;
				
				if (Physics.Raycast (point, Vector3.down, out hit, Mathf.Infinity, (1 << m_floorLayer) | (1 << m_gameElementsVisualLayer) | (1 << m_faradayFenceLayer)))
				{
					if (hit.collider.gameObject.layer != m_floorLayer && hit.collider.transform.parent != transform)
					{
						Gizmos.color = Color.red;
					}
				}
				else
				{
					Gizmos.color = Color.red;
				}
				
				Gizmos.DrawSphere (new Vector3 (point.x, point.y, point.z), 0.1f);
				Gizmos.DrawRay (new Vector3 (point.x, point.y, point.z), Vector3.down);
			}
		}
	}

	public void OnDrawGizmosSelected ()
	{
		// Shows the connection radius and marks grouped and ignored nodes with icons.
		if (m_radius > 0.0f)
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawWireSphere (transform.position, m_radius);
		}

		foreach (Node node in m_groupedNodes)
		{
			Gizmos.DrawIcon (node.position, "group.png", true);
		}

		foreach (Node node in m_ignoredNodes)
		{
			Gizmos.DrawIcon (node.position, "ignore.png", true);
		}
	}

	public virtual void Update ()
	{
		// Mobile elements keep the shadow directly below them, just above y = 0.
		if (m_shadow && m_mobile)
		{
			m_shadow.position = new Vector3 (transform.position.x, 0.01f, transform.position.z);
		}
		
		switch (m_state)
		{
		// INITIAL lasts one frame, so POWER_OFF's entry effects run on start and after Reset.
		case State.INITIAL:
			SetState (State.POWER_OFF);
			break;
			
		case State.POWER_OFF:
			// Needs at least m_powerThreshold links; with m_requiresCursorConnection set, m_origin
			// must also be set.
			if (m_degree >= m_powerThreshold)
			{
				if (!m_requiresCursorConnection || m_origin)
				{
					SetState (State.TURNING_ON);
				}
			}
			break;
			
			
		// Example: with m_turnOnDuration 0.5 at 60 fps, POWER_ON comes after about 30 powered
		// frames. Losing power before then drops back to POWER_OFF, and the timer starts again.
		case State.TURNING_ON:
			if (m_degree >= m_powerThreshold && (!m_requiresCursorConnection || m_origin))
			{
				m_timer += Time.deltaTime;
				
				if (m_timer >= m_turnOnDuration)
				{
					SetState (State.POWER_ON);
				}
			}
			else
			{
				SetState (State.POWER_OFF);
			}
			break;
			
			
		case State.POWER_ON:
			if (m_degree < m_powerThreshold || 
			    (m_requiresCursorConnection && !m_origin))
			{
				SetState (State.TURNING_OFF);
			}
			break;
			
		// Regaining power while turning off goes straight to POWER_ON, which replays the turn-on
		// sounds and raises the activated event again.
		case State.TURNING_OFF:
			if (m_degree >= m_powerThreshold && (!m_requiresCursorConnection || m_origin))
			{
				SetState (State.POWER_ON);
			}
			else
			{
				m_timer += Time.deltaTime;
				
				if (m_timer >= m_turnOffDuration)
				{
					if (m_turnOffSound != null)
					{
						audio.PlayOneShot (m_turnOffSound);
					}
					
					SetState (State.POWER_OFF);
					
					EventManager.RaiseOnGameElementDeactivated (this);
				}
			}
			break;
			
			
		// Nothing here leaves WIN; only Reset does.
		case State.WIN:
			break;
			
			
		case State.GRABBED:
			// Lift curve: y rises from m_initialPosition.y to 2.5 above it over 0.15 s, then
			// FLOATING takes over with Y frozen.
			Vector3 position = transform.position;
			position.y = m_initialPosition.y + Easing.Apply (0.0f, FLOAT_HEIGHT, m_timer, GRAB_DURATION, EasingType.OUT_QUADRATIC);
			rigidbody.MovePosition (position);
			
			m_timer += Time.deltaTime;
			
			if (m_timer >= GRAB_DURATION)
			{
				SetState (State.FLOATING);
			}
			break;
			
			
		case State.FLOATING:
			// Only positions where all five probes hit the floor are remembered as valid.
			if (IsAboveValidPosition ())
			{
				if (m_shadow && m_shadowEnabled)
				{
					m_shadow.gameObject.SetActive (true);
				}
				
				m_lastValidPosition = transform.position;
			}
			else
			{
				if (m_shadow && m_shadowEnabled)
				{
					m_shadow.gameObject.SetActive (false);
				}
			}
			
			// Only horizontal change is reported, and only when it is nonzero.
			Vector3 movementDiff		= transform.position - m_movementPreviousPosition;
			movementDiff.y				= 0.0f;
			
			if (movementDiff.magnitude > 0.0f)
			{
				EventManager.RaiseOnGameElementMoved (this, movementDiff);
			}
			
			m_movementPreviousPosition	= transform.position;
			break;
			
			
		case State.RELEASED:
			// m_timer is not reset on entry, so the drop runs the lift curve backward from where
			// the lift stopped. After a full lift, the element falls from 2.5 over about 0.15 s.
			Vector3 releasedPosition = transform.position;
			releasedPosition.y = m_initialPosition.y + Easing.Apply (0.0f, FLOAT_HEIGHT, m_timer, GRAB_DURATION, EasingType.OUT_QUADRATIC);
			rigidbody.MovePosition (releasedPosition);
			
			m_timer -= Time.deltaTime;
			
			if (m_timer <= 0.0f)
			{
				// Final snap to the exact start height before POWER_OFF restores the element's
				// layers.
				releasedPosition.y = m_initialPosition.y;
				
				rigidbody.MovePosition (releasedPosition);
				
				SetState (State.POWER_OFF);
				
				if (m_releaseSound != null)
				{
					audio.PlayOneShot (m_releaseSound);
				}
			}
			
			if (IsAboveValidPosition ())
			{
				if (m_shadow && m_shadowEnabled)
				{
					m_shadow.gameObject.SetActive (true);
				}
			}
			else
			{
				if (m_shadow && m_shadowEnabled)
				{
					m_shadow.gameObject.SetActive (false);
				}
			}
			break;
			
			
		case State.RESTORING_TO_VALID:
			// Slides horizontally from the release point to the last valid point over 0.25 s at
			// the current height, then RELEASED lowers it.
			Vector3 newPos		= Easing.Apply (m_releasePosition, m_lastValidPosition, m_restoreTimer, RESTORE_TO_VALID_DURATION, EasingType.OUT_QUADRATIC);
			newPos.y			= transform.position.y;
			
			rigidbody.MovePosition (newPos);
			
			m_restoreTimer		+= Time.deltaTime;
			
			if (m_restoreTimer >= RESTORE_TO_VALID_DURATION)
			{
				newPos			= m_lastValidPosition;
				
				rigidbody.MovePosition (newPos);
				
				SetState (State.RELEASED);
			}
			break;
		}
	}
	
	public virtual void FixedUpdate ()
	{
		switch (m_state)
		{
		case State.FLOATING:
			// Velocity steering needs a non-kinematic body, and only FLOATING entry sets one up.
			if (rigidbody && !rigidbody.isKinematic)
			{
				Vector3 vel = m_movementTarget - rigidbody.position;
				
				if (vel.magnitude < FLOAT_MOVEMENT_THRESHOLD)
				{
					rigidbody.velocity = Vector3.zero;
				}
				else
				{
					// Speed is distance × deltaTime × 1000, capped at 60. With 0.02 s steps, a
					// target 0.5 units away gives 10 units/s, and one 5 units away gives 100,
					// clamped to 60. Below 0.01 units the body is stopped.
					vel = vel.normalized * Time.deltaTime * vel.magnitude * FLOAT_MOVEMENT_FACTOR;
					vel = Vector3.ClampMagnitude (vel, FLOAT_MOVEMENT_VELOCITY_MAX);
					
					rigidbody.velocity = vel;
				}
			}
			break;
		}
	}
	
	public override List<Node> FindNeighbors (Graph graph)
	{
		m_neighbors.Clear ();
		
		// Unpowered or zero-radius elements offer no links.
		if (!powered || m_radius <= 0.0f)
		{
			return m_neighbors;
		}
		
		// All dummies go back to the pool before this call hands any out.
		for (int i = 0; i < DUMMY_NODE_NUM; i++)
		{
			m_dummyNodes[i].gameObject.SetActive(false);
		}

		// Grouped nodes are linked regardless of distance or fences.
		m_neighbors.AddRange (m_groupedNodes);
		
		List<Node> nearbyNodes = new List<Node> (graph.nodes.Count);
		
		// Candidates are colliders on the logical layer within m_radius of this node.
		Collider[] colliders = Physics.OverlapSphere (position, m_radius, 1 << m_gameElementsLogicalLayer);
		
		foreach (Collider collider in colliders)
		{
			nearbyNodes.Add (collider.gameObject.GetComponent<Node> ());
		}
		
		bool exclusiveActivation = false;
		
		RaycastHit raycastHit;
		
		// Exclusive first
		foreach (Node node in nearbyNodes)
		{
			// Exclusive nodes are tried first. The ray length is capped at both the radius and the
			// node's distance, so a fence behind the node does not count.
			if (node.id != id && !node.excluded && node.exclusive && !ignoredNodes.Contains (node))
			{
				// Raycast from this node to the neighbor, do we hit a fence?
				if (Physics.Raycast (position, node.position - position, out raycastHit, Mathf.Min (m_radius, (node.position - position).magnitude), (1 << m_faradayFenceLayer)))
				{
					// A blocked link ends on a dummy node at the fence hit point rather than on
					// the node.
					m_neighbors.Add (GetDummyNode (raycastHit.point));
				}
				else
				{
					// Not shielded, so add it as valid neighbor
					m_neighbors.Add (node);
					
					exclusiveActivation = true;
				}
			}
		}
		
		// If any exclusive node is reachable, non-exclusive nodes are skipped entirely.
		if (exclusiveActivation)
		{
			return m_neighbors;
		}

		foreach (Node node in nearbyNodes)
		{
			if (node.id != id && !node.excluded && !node.exclusive && !ignoredNodes.Contains (node))
			{
				// Raycast from this node to the neighbor, do we hit a fence?
				if (Physics.Raycast (position, node.position - position, out raycastHit, Mathf.Min (m_radius, (node.position - position).magnitude), (1 << m_faradayFenceLayer)))
				{
					if (raycastHit.collider.gameObject.layer == m_faradayFenceLayer)
					{
						m_neighbors.Add (GetDummyNode (raycastHit.point));
					}
				}
				else
				{
					// Not shielded, so add it as valid neighbor
					m_neighbors.Add (node);
				}
			}
		}
		
		return m_neighbors;
	}

	public virtual bool Grab ()
	{
		// Mobile elements can be picked up unless they are still dropping or sliding back; in
		// those states a mobile element gets false and no sound.
		if (mobile && m_state != State.RELEASED && m_state != State.RESTORING_TO_VALID)
		{
			// A powered element goes off as it is lifted: its hum stops and it is reported off.
			if (m_state == State.POWER_ON || m_state == State.TURNING_OFF)
			{
				audio.Stop ();
				EventManager.RaiseOnGameElementDeactivated (this);
			}
			
			SetState (State.GRABBED);
			
			return true;
		}
		else if (!mobile && m_grabErrorSound != null && Time.time - m_grabErrorSoundTimestamp > GRAB_ERROR_SOUND_DELAY)
		{
			m_grabErrorSoundTimestamp	= Time.time;
			audio.PlayOneShot (m_grabErrorSound);
		}
		
		return false;
	}
	
	public virtual void Release ()
	{
		// Over a floor-only spot the element drops in place; otherwise it first slides back to
		// m_lastValidPosition.
		if (IsAboveValidPosition ())
		{
			SetState (State.RELEASED);
		}
		else
		{
			SetState (State.RESTORING_TO_VALID);
		}

		EventManager.RaiseOnGameElementReleased (this);
	}
	
	public virtual bool MoveToScreenPositon (Vector2 screenPos)
	{
		Vector3 curScreenPos = new Vector3 (screenPos.x, screenPos.y);
		
		float enter;
		
		Ray ray = Camera.main.ScreenPointToRay (curScreenPos);
		
		// The hit distance on the fixed drag plane gives the point. Only the target is set;
		// FixedUpdate moves the body toward it while FLOATING.
		m_movementPlane.Raycast (ray, out enter);
		
		Vector3 pos = ray.GetPoint (enter);
		pos.y = transform.position.y;
		
		m_movementTarget = pos;
		
		return true;
	}

	public virtual GameElementType type
	{
		get
		{
			return m_type;
		}
	}
	
	public virtual bool mobile
	{
		get
		{
			return m_mobile;
		}
	}
	
	public virtual bool powered
	{
		get
		{
			// TURNING_OFF and WIN still count as powered, so those elements keep offering links in
			// FindNeighbors.
			return m_state == State.POWER_ON || m_state == State.TURNING_OFF || m_state == State.WIN;
		}
	}

	public override Transform lightningTarget
	{
		get
		{
			return m_lightningTarget == null? transform: m_lightningTarget;
		}
	}

	public virtual bool unusedBonus
	{
		get
		{
			return m_unusedBonus;
		}
	}
	
	public virtual float radius
	{
		get
		{
			return m_radius;
		}
	}

	public virtual bool canRelease
	{
		get
		{
			// Release is allowed while still lifting, because the grab point is already stored as
			// m_lastValidPosition, or whenever the element is over a floor-only spot.
			return m_state == State.GRABBED || IsAboveValidPosition ();
		}
	}

	protected void OnLevelEnded (Level level)
	{
		audio.Stop ();
	}
	
	protected void OnLevelWon (Level level)
	{
		if (m_disconnectOnWin)
		{
			excluded = true;
		}
		
		// Only elements that are on or turning off enter WIN and spawn their win effects.
		if (m_state == State.POWER_ON || m_state == State.TURNING_OFF)
		{
			SetState (State.WIN);
		}
	}
	
	protected virtual bool IsAboveValidPosition ()
	{
		RaycastHit hit;
		Vector3 point = Vector3.zero;
		
		for (int i = 0; i < 5; i++)
		{
			// Probes start 10 units above the collider bottom, at the centers of the four bottom
			// edges and at the bottom center. Each probe must hit floor before any visual element
			// or fence, and a probe that hits nothing also fails.
			point.y = collider.bounds.min.y + 10.0f;
			
			switch (i)
			{
			case 0:
				point.x = (collider.bounds.min.x + collider.bounds.max.x) / 2.0f;
				point.z = collider.bounds.min.z;
				break;
			case 1:
				point.x = collider.bounds.min.x;
				point.z = (collider.bounds.min.z + collider.bounds.max.z) / 2.0f;
				break;
			case 2:
				point.x = (collider.bounds.min.x + collider.bounds.max.x) / 2.0f;
				point.z = collider.bounds.max.z;
				break;
			case 3:
				point.x = collider.bounds.max.x;
				point.z = (collider.bounds.min.z + collider.bounds.max.z) / 2.0f;
				break;
			case 4:
				point.x = (collider.bounds.min.x + collider.bounds.max.x) / 2.0f;
				point.z = (collider.bounds.min.z + collider.bounds.max.z) / 2.0f;
				break;
			}
			
			if (Physics.Raycast (point, Vector3.down, out hit, Mathf.Infinity, (1 << m_floorLayer) | (1 << m_gameElementsVisualLayer) | (1 << m_faradayFenceLayer)))
			{
				if (hit.collider.gameObject.layer != m_floorLayer)
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		
		return true;
	}

	protected virtual Node GetDummyNode (Vector3 position)
	{
		// Takes the first inactive dummy, activates it and places it at the given point with y
		// fixed at 1; returns null once all 16 are active.
		for (int i = 0; i < DUMMY_NODE_NUM; i++)
		{
			// If the node is available
			if (!m_dummyNodes[i].gameObject.activeSelf)
			{
				// mark it as used
				m_dummyNodes[i].gameObject.SetActive(true);
				
				// position it
				position.y = 1.0f;
				
				m_dummyNodes[i].transform.position = position;
				
				// return it
				return m_dummyNodes[i];
			}
		}
		
		// whops, we have more intersections than nodes
		return null;
	}


	protected virtual void PlayAnimation (string name, bool queued = false)
	{
		// Crossfades every enabled child Animation that owns the clip; the queued form waits for
		// the current clip to finish.
		foreach (Animation animation in m_animations)
		{
			if (animation.enabled && animation.GetClip (name) != null)
			{
				if (queued)								animation.CrossFadeQueued (name);
				else									animation.CrossFade (name);
			}
		}
	}
	
	protected virtual bool IsAnimationPlaying (string name)
	{
		foreach (Animation animation in m_animations)
		{
			if (animation.enabled && animation.GetClip (name) != null && animation.IsPlaying (name))
			{
				return true;
			}
		}
		
		return false;
	}

	protected virtual void RewindAnimation (string name)
	{
		foreach (Animation animation in m_animations)
		{
			if (animation.enabled && animation.GetClip (name) != null)
			{
				animation.Rewind (name);
			}
		}
	}

	protected virtual void SetState (State state)
	{
		m_state = state;
		
		switch (m_state)
		{
		case State.INITIAL:
			m_timer = 0.0f;
			break;

		case State.POWER_OFF:
			// Puts the element back into the graph and onto the logical and visual layers that
			// grabbing and floating changed.
			excluded = false;

			m_timer = 0.0f;

			if (rigidbody && m_mobile)
			{
				// Mobile elements are snapped to their start height.
				transform.position = new Vector3 (transform.position.x, m_initialPosition.y, transform.position.z);
			}
			
			collider.enabled = true;
			gameObject.layer = m_gameElementsLogicalLayer;
			
			if (m_visualCollider)						m_visualCollider.gameObject.layer = m_gameElementsVisualLayer;
			
			PlayAnimation ("power off");
			break;

		case State.TURNING_ON:
			m_timer = 0.0f;
			
			PlayAnimation ("turning on");
			break;

		case State.POWER_ON:
			m_timer = 0.0f;
			
			// If "turning on" is still playing, "power on" is queued after it rather than cutting
			// it off.
			PlayAnimation ("power on", IsAnimationPlaying ("turning on"));

			if (m_turnOnSound != null)
			{
				audio.PlayOneShot (m_turnOnSound);
			}
			
			if (m_powerOnSound != null)
			{
				// The looped hum plays until TURNING_OFF, Grab, OnLevelEnded or OnDisable stops
				// the source.
				audio.clip = m_powerOnSound;
				audio.loop = true;
				
				audio.Play ();
			}
			
			EventManager.RaiseOnGameElementActivated (this);
			break;
			
		case State.TURNING_OFF:
			m_timer = 0.0f;
			
			PlayAnimation ("turning off");
			
			audio.Stop ();
			break;

		case State.WIN:
			m_timer = 0.0f;

			if (m_winEffects != null && m_winEffects.Length > 0)
			{
				foreach (GameObject go in m_winEffects)
				{
					// Each effect is instantiated as a child at the element's origin.
					GameObject obj		= Instantiate (go) as GameObject;
					obj.transform.parent	= transform;
					obj.transform.localPosition = Vector3.zero;
				}
			}
			break;
			
		case State.GRABBED:
			m_timer = 0.0f;

			m_movementPreviousPosition = transform.position;
			// The grab point counts as valid, so a release over invalid ground can slide back to
			// it.
			m_lastValidPosition = transform.position;

			// The floating layer and the excluded flag keep the element out of FindNeighbors'
			// overlap query and out of the graph while it is carried.
			gameObject.layer = m_gameElementsFloatingLayer;
			
			excluded = true;
			
			PlayAnimation ("power off");
			
			if (m_grabSound != null)
			{
				audio.PlayOneShot (m_grabSound);
			}
			
			EventManager.RaiseOnGameElementGrabbed (this);
			break;
			
		case State.FLOATING:
			m_movementTarget			= transform.position;
			
			// Physics now moves the body; Y and rotation are frozen, so FixedUpdate's velocity
			// only slides it across the plane.
			rigidbody.isKinematic		= false;
			rigidbody.constraints		= RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
			
			// The visual collider leaves the visual layer, so the probes in IsAboveValidPosition
			// do not hit the element itself.
			if (m_visualCollider)			m_visualCollider.gameObject.layer = m_gameElementsFloatingLayer;
			break;
			
		case State.RELEASED:
			// Back to kinematic, so Update's MovePosition calls place the body directly.
			rigidbody.isKinematic		= true;
			rigidbody.constraints		= RigidbodyConstraints.None;
			
			if (m_shadow && m_shadowEnabled)
			{
				m_shadow.gameObject.SetActive (true);
			}
			
			if (m_visualCollider)			m_visualCollider.gameObject.layer = m_gameElementsVisualLayer;
			break;
			
		case State.RESTORING_TO_VALID:
			rigidbody.isKinematic		= true;
			rigidbody.constraints		= RigidbodyConstraints.None;
			
			m_releasePosition			= transform.position;
			m_restoreTimer				= 0.0f;
			
			if (m_visualCollider)			m_visualCollider.gameObject.layer = m_gameElementsVisualLayer;
			break;
		}
	}
}

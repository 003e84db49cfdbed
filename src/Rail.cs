/*
 * Slides a mounted element back and forth between child transforms "start" and "end", with eased
 * moves and a pause at each end, but only while this rail is powered. The rail links only to that
 * element, which ignores the rail as a neighbor.
 */
using UnityEngine;

public class Rail : GameElement
{
	public enum MotionPhase
	{
		WAITING_START = 0,
		MOVING_START_TO_END,
		WAITING_END,
		MOVING_END_TO_START
	}

	private Transform m_start;
	private Transform m_end;

	public GameElement m_mountedElement;
	public float m_movementTime			= 2.0f;
	public float m_waitTime				= 0.5f;
	public float m_mountPosition		= 0.5f;
	public bool m_reverse;
	
	private MotionPhase m_motionPhase;
	private float m_motionTimer;

	public override void Awake ()
	{
		base.Awake ();
		
		// Starts mid-move: m_mountPosition, clamped to 0..1, sets the elapsed time. With 0.5 and 2
		// s, the timer is 1 s and the element sits at the eased midpoint.
		m_motionPhase				= MotionPhase.MOVING_START_TO_END;
		m_motionTimer				= Mathf.Clamp01 (m_mountPosition) * m_movementTime;
		
		m_start						= Utils.FindTransform (transform, "start", true);
		m_end						= Utils.FindTransform (transform, "end", true);
		
		// Reverse swaps the ends, so motion heads toward the other child first.
		if (m_reverse)
		{
			Transform tmp			= m_start;
			m_start					= m_end;
			m_end					= tmp;
		}
		
		m_mountedElement.transform.position = Easing.Apply (m_start.position, m_end.position, m_motionTimer, m_movementTime, EasingType.IN_OUT_QUADRATIC);
		
		m_mountedElement.ignoredNodes.Add (this);
		groupedNodes.Add (m_mountedElement);
	}
	
	public override void Update ()
	{
		base.Update ();
		
		// Motion pauses in place whenever the rail is not POWER_ON, keeping its phase and timer.
		if (m_state == State.POWER_ON)
		{
			switch (m_motionPhase)
			{
			case MotionPhase.WAITING_START:
				m_motionTimer += Time.deltaTime;
				
				if (m_motionTimer >= m_waitTime)
				{
					m_motionPhase = MotionPhase.MOVING_START_TO_END;
					m_motionTimer = 0.0f;
				}
				break;
				
				
			case MotionPhase.MOVING_START_TO_END:
				m_mountedElement.transform.position = Easing.Apply (m_start.position, m_end.position, m_motionTimer, m_movementTime, EasingType.IN_OUT_QUADRATIC);
				
				m_motionTimer += Time.deltaTime;
				
				if (m_motionTimer >= m_movementTime)
				{
					// Snaps exactly to the end, so time overshoot leaves no offset.
					m_mountedElement.transform.position = m_end.position;
					
					m_motionPhase = MotionPhase.WAITING_END;
					m_motionTimer = 0.0f;
				}
				break;
				
				
			case MotionPhase.WAITING_END:
				m_motionTimer += Time.deltaTime;
				
				if (m_motionTimer >= m_waitTime)
				{
					m_motionPhase = MotionPhase.MOVING_END_TO_START;
					m_motionTimer = 0.0f;
				}
				break;
				
				
			case MotionPhase.MOVING_END_TO_START:
				m_mountedElement.transform.position = Easing.Apply (m_end.position, m_start.position, m_motionTimer, m_movementTime, EasingType.IN_OUT_QUADRATIC);
				
				m_motionTimer += Time.deltaTime;
				
				if (m_motionTimer >= m_movementTime)
				{
					m_mountedElement.transform.position = m_start.position;
					
					m_motionPhase = MotionPhase.WAITING_START;
					m_motionTimer = 0.0f;
				}
				break;
			}
		}
	}
	
	public override System.Collections.Generic.List<Node> FindNeighbors (Graph graph)
	{
		// Links only to the mounted element, regardless of power or radius.
		m_neighbors.Clear ();
		m_neighbors.Add (m_mountedElement);
		
		return m_neighbors;
	}
}

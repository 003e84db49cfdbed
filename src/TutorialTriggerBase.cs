using UnityEngine;

/// <summary>
/// Base for tutorial triggers. A trigger fires only while ACTIVE, either at once or, with m_delay
/// &gt; 0, after waiting in DELAY.
/// </summary>
public class TutorialTriggerBase : MonoBehaviour {

	// Public delegates
	
	public delegate void TriggerFiredEventHandler(TutorialTriggerBase trigger);
	
	// Public events
	public event TriggerFiredEventHandler OnTriggerFired;
	
	// Public variables
	public float m_delay;
	
	// Protected variables
	protected State m_state;

	// Protected variables
	protected float m_timer;

	// Protected enums
	protected enum State {
		/// <summary>
		/// INITIAL: not armed. ACTIVE: listening. DELAY: counting down. DONE: stops firing until
		/// Reset.
		/// </summary>
		INITIAL,
		ACTIVE,
		DELAY,
		DONE
	}

	// Virtual methods

	// Awake
	public virtual void Awake() {
	}

	// Start
	public virtual void Start() {
	}

	// Reset the trigger
	public virtual void Reset() {
		m_state = State.INITIAL;
		m_timer = 0.0f;
	}
	
	// OnEnable
	public virtual void OnEnable() {
	}
	
	// OnDisable
	public virtual void OnDisable() {
	}	
	
	// Update
	public virtual void Update() {
		if(m_state == State.DELAY) {
			m_timer += Time.deltaTime;
			
			if(m_timer >= m_delay) {
				// The state stays DELAY after firing, so the event repeats every frame until the
				// owner deactivates or resets the trigger.
				RaiseEvent();
			}
		}
	}	
	
	// Activate the trigger
	public virtual void Activate() {
		// An ACTIVE, DELAY or DONE trigger is not re-armed without Reset.
		if(m_state == State.INITIAL) {
			m_state = State.ACTIVE;
		}
	}
	
	// Deactivate the trigger
	public virtual void Deactivate() {
		m_state = State.DONE;
	}

	// Protected methods

	// Fire the event
	protected void RaiseEvent() {
		// The null check avoids an exception when nothing subscribes to the event.
		if(OnTriggerFired != null) {
			OnTriggerFired(this);
		}
	}
}

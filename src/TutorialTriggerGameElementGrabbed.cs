/*
 * Fires its tutorial trigger when the player grabs the assigned GameElement while the trigger is
 * armed, immediately or after m_delay through the base class Update.
 */
using UnityEngine;

public class TutorialTriggerGameElementGrabbed : TutorialTriggerBase {
	
	// Public variables
	
	public GameElement m_gameElement;
	
	// Awake
	public override void Awake() {
		base.Awake();
	}
	
	// Start
	public override void Start() {
		base.Start();
	}
	
	// OnEnable
	public override void OnEnable() {
		base.OnEnable();
		
		EventManager.OnGameElementGrabbed += new EventManager.GameElementGrabbedEventHandler(OnGameElementGrabbed);
	}
	
	// OnDisable
	public override void OnDisable() {
		base.OnDisable();
		
		EventManager.OnGameElementGrabbed -= new EventManager.GameElementGrabbedEventHandler(OnGameElementGrabbed);
	}
	
	// Event handlers
	
	private void OnGameElementGrabbed(GameElement gameElement) {
		// Grabs of other elements, or a missing assignment, leave the trigger armed and silent.
		if(m_state == State.ACTIVE && m_gameElement != null && m_gameElement == gameElement) {
			if(m_delay > 0.0f) {
				m_timer = 0.0f;
				m_state = State.DELAY;
			} else {
				RaiseEvent();
			}
		}
	}
}

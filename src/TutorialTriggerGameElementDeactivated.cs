/*
 * Fires its tutorial trigger when its assigned GameElement is deactivated while the trigger is
 * armed, immediately or after a positive m_delay counted in the base class Update.
 */
using UnityEngine;

public class TutorialTriggerGameElementDeactivated : TutorialTriggerBase {
	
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
		
		EventManager.OnGameElementDeactivated += new EventManager.GameElementDeactivatedEventHandler(OnGameElementDeactivated);
	}
	
	// OnDisable
	public override void OnDisable() {
		base.OnDisable();
		
		EventManager.OnGameElementDeactivated -= new EventManager.GameElementDeactivatedEventHandler(OnGameElementDeactivated);
	}
	
	// Event handlers
	
	private void OnGameElementDeactivated(GameElement gameElement) {
		// An unassigned element means the trigger never fires; deactivations of other elements are
		// ignored.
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

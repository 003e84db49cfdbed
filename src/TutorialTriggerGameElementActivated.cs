/*
 * Fires its tutorial trigger when the GameElement assigned to it is activated while the trigger is
 * armed, at once or after m_delay through the base class Update.
 */
using UnityEngine;

public class TutorialTriggerGameElementActivated : TutorialTriggerBase {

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
		
		EventManager.OnGameElementActivated += new EventManager.GameElementActivatedEventHandler(OnGameElementActivated);
	}
	
	// OnDisable
	public override void OnDisable() {
		base.OnDisable();

		EventManager.OnGameElementActivated -= new EventManager.GameElementActivatedEventHandler(OnGameElementActivated);
	}
	
	// Event handlers
	
	private void OnGameElementActivated(GameElement gameElement) {
		// With no element assigned the trigger never fires, and activations of other elements are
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

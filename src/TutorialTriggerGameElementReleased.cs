/*
 * Fires its tutorial trigger when the assigned GameElement is released near an optional target
 * while the trigger is armed, at once or after m_delay through the base class Update.
 */
using UnityEngine;

public class TutorialTriggerGameElementReleased : TutorialTriggerBase {

	// Public variables
	
	public GameElement m_gameElement;
	public Transform m_targetPosition;
	public float m_radiusThreshold = 1.5f;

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

		EventManager.OnGameElementReleased += new EventManager.GameElementReleasedEventHandler(OnGameElementReleased);
	}
	
	// OnDisable
	public override void OnDisable() {
		base.OnDisable();

		EventManager.OnGameElementReleased -= new EventManager.GameElementReleasedEventHandler(OnGameElementReleased);
	}
	
	// Event handlers
	
	private void OnGameElementReleased(GameElement gameElement) {
		if(m_state == State.ACTIVE && m_gameElement != null && m_gameElement == gameElement) {
			// Without a target the distance stays 0, so any release of the element counts.
			float distance = 0.0f;
			
			if(m_targetPosition != null) {
				Vector3 position = m_targetPosition.position - m_gameElement.position;
				// Height is ignored: with the target at (3, 5, 4) and the element at (0, 0, 0) the
				// distance is 5, above the default 1.5 threshold, so nothing fires.
				position.y = 0.0f;
				distance = position.magnitude;
			}
			
			if(distance <= m_radiusThreshold) {
				if(m_delay > 0.0f) {
					m_timer = 0.0f;
					m_state = State.DELAY;
				} else {
					RaiseEvent();
				}
			}
		}
	}
}

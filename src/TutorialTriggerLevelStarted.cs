/*
 * Fires its tutorial trigger when a level starts while the trigger is armed, immediately or after
 * a positive m_delay counted in the base class Update.
 */
using UnityEngine;

public class TutorialTriggerLevelStarted : TutorialTriggerBase {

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
		
		EventManager.OnLevelStarted += new EventManager.LevelStartedEventHandler(OnLevelStarted);
	}

	// OnDisable
	public override void OnDisable() {
		base.OnDisable();

		EventManager.OnLevelStarted -= new EventManager.LevelStartedEventHandler(OnLevelStarted);
	}

	// Event handlers

	private void OnLevelStarted(Level level) {
		if(m_state == State.ACTIVE) {
			if(m_delay > 0.0f) {
				m_timer = 0.0f;
				m_state = State.DELAY;
			} else {
				RaiseEvent();
			}
		}
	}
}

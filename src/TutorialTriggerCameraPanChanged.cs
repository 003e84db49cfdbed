/*
 * Fires its tutorial trigger when the camera is panned while the trigger is armed, either at once
 * or, with a positive m_delay, after the base class Update counts the delay down.
 */
using UnityEngine;

public class TutorialTriggerCameraPanChanged : TutorialTriggerBase {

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
		
		EventManager.OnCameraPanned += new EventManager.CameraPannedEventHandler(OnCameraPanned);
	}

	// OnDisable
	public override void OnDisable() {
		base.OnDisable();

		EventManager.OnCameraPanned -= new EventManager.CameraPannedEventHandler(OnCameraPanned);
	}

	// Event handlers

	private void OnCameraPanned(CameraController camera) {
		// RaiseEvent keeps the state ACTIVE, so another pan fires again unless a listener
		// deactivates the trigger.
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

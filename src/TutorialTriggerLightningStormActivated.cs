/*
 * Fires its tutorial trigger when a lightning storm is activated while the trigger is armed,
 * immediately or after m_delay through the base class Update.
 */
using UnityEngine;

public class TutorialTriggerLightningStormActivated : TutorialTriggerBase {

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
		
		EventManager.OnLightningStormActivated += new EventManager.LightningStormActivatedEventHandler(OnLightningStormActivated);
	}

	// OnDisable
	public override void OnDisable() {
		base.OnDisable();

		EventManager.OnLightningStormActivated -= new EventManager.LightningStormActivatedEventHandler(OnLightningStormActivated);
	}

	// Event handlers

	private void OnLightningStormActivated(LightningStormManager manager) {
		// The manager argument is not checked; any storm activation counts.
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

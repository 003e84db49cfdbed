/*
 * Fires its tutorial trigger when any energy source is activated while the trigger is armed, at
 * once or after a positive m_delay counted in the base class Update.
 */
using UnityEngine;

public class TutorialTriggerEnergySourceActivated : TutorialTriggerBase {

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
		
		EventManager.OnEnergySourceActivated += new EventManager.EnergySourceActivatedEventHandler(OnEnergySourceActivated);
	}

	// OnDisable
	public override void OnDisable() {
		base.OnDisable();

		EventManager.OnEnergySourceActivated -= new EventManager.EnergySourceActivatedEventHandler(OnEnergySourceActivated);
	}

	// Event handlers

	private void OnEnergySourceActivated(EnergySource source) {
		if(m_state == State.ACTIVE) {
			// A zero or negative delay fires within this event call.
			if(m_delay > 0.0f) {
				m_timer = 0.0f;
				m_state = State.DELAY;
			} else {
				RaiseEvent();
			}
		}
	}
}

/*
 * Fires its tutorial trigger when a level is won or lost while the trigger is armed, at once or
 * after m_delay through the base class Update.
 */
using UnityEngine;

public class TutorialTriggerLevelEnded : TutorialTriggerBase {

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
		
		// Win and loss share one handler, as both events pass a Level.
		EventManager.OnLevelWon += new EventManager.LevelWonEventHandler(OnLevelEnded);
		EventManager.OnLevelLost += new EventManager.LevelLostEventHandler(OnLevelEnded);
	}

	// OnDisable
	public override void OnDisable() {
		base.OnDisable();

		EventManager.OnLevelWon -= new EventManager.LevelWonEventHandler(OnLevelEnded);
		EventManager.OnLevelLost -= new EventManager.LevelLostEventHandler(OnLevelEnded);
	}

	// Event handlers

	private void OnLevelEnded(Level level) {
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

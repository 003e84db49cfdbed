/// <summary>
/// A tutorial trigger that reacts to a lightning storm being disarmed, listening only while
/// enabled. While ACTIVE, a positive m_delay zeroes the timer and enters DELAY; otherwise the event
/// is raised immediately. Other states ignore it.
/// </summary>
public class TutorialTriggerLightningStormDisarmed : TutorialTriggerBase {
	public override void Awake() {
	     base.Awake();
	}

	public override void Start() {
	     base.Start();
	}

	public override void OnEnable() {
		base.OnEnable();
		EventManager.OnLightningStormDisarmed += new EventManager.LightningStormDisarmedEventHandler(OnLightningStormDisarmed);
	}

	public override void OnDisable() {
		base.OnDisable();
		EventManager.OnLightningStormDisarmed -= new EventManager.LightningStormDisarmedEventHandler(OnLightningStormDisarmed);
	}

	private void OnLightningStormDisarmed(LightningStormManager manager) {
	    if (m_state != State.ACTIVE) return;
	    if (m_delay > 0) {
	        m_timer = 0.0f;
	        m_state = State.DELAY;
	    }
	    else {
	        RaiseEvent();
	    }
	}
}

/// <summary>
/// A tutorial trigger that reacts to a lightning storm being armed, listening only while enabled.
/// While ACTIVE, it zeroes its timer and enters DELAY when m_delay is positive; otherwise it raises
/// its event at once. In any other state the event is ignored.
/// </summary>
public class TutorialTriggerLightningStormArmed : TutorialTriggerBase {
    public override void Awake() {
         base.Awake();
    }

    public override void Start() {
         base.Start();
    }

    public override void OnEnable() {
        base.OnEnable();
    	EventManager.OnLightningStormArmed += new EventManager.LightningStormArmedEventHandler(OnLightningStormArmed);
    }

    public override void OnDisable() {
        base.OnDisable();
    	EventManager.OnLightningStormArmed -= new EventManager.LightningStormArmedEventHandler(OnLightningStormArmed);
    }

    private void OnLightningStormArmed(LightningStormManager manager) {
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

/// <summary>
/// Fires when the TutorialMessage assigned to m_message is shown; other messages, or an unassigned
/// m_message, are ignored. While ACTIVE, a positive m_delay zeroes the timer and switches to DELAY;
/// otherwise the event is raised immediately. It listens only while enabled.
/// </summary>
public class TutorialTriggerMessageShown : TutorialTriggerBase {
    public TutorialMessage m_message;

    public override void Awake() {
        base.Awake();
    }

    public override void Start() {
        base.Start();
    }

    public override void OnEnable() {
        base.OnEnable();
        EventManager.OnTutorialMessageShown += new EventManager.TutorialMessageShownEventHandler(OnMessageShown);
    }

    public override void OnDisable() {
        base.OnDisable();
        EventManager.OnTutorialMessageShown -= new EventManager.TutorialMessageShownEventHandler(OnMessageShown);
    }

    private void OnMessageShown(TutorialMessage message) {
        if (m_state != State.ACTIVE || m_message == null || m_message != message) return;
        if (m_delay > 0) {
            m_timer = 0.0f;
            m_state = State.DELAY;
        }
        else {
            RaiseEvent();
        }
    }
}

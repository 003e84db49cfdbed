/// <summary>
/// Fires when a menu button named TutorialOKButton is pressed on any screen, using the event that
/// MenuScreen.OnClick raises. While ACTIVE it delays or raises its event, and it listens only while
/// enabled.
/// </summary>
public class TutorialTriggerTapGesture : TutorialTriggerBase {
	private readonly string BUTTON_NAME = "TutorialOKButton";

	public override void Awake() {
	     base.Awake();
	}

	public override void Start() {
	     base.Start();
	}

	public override void OnEnable() {
		base.OnEnable();
		EventManager.OnMenuButtonPressed += new EventManager.MenuButtonPressedEventHandler(OnMenuButtonPressed);
	}

	public override void OnDisable() {
		base.OnDisable();
		EventManager.OnMenuButtonPressed -= new EventManager.MenuButtonPressedEventHandler(OnMenuButtonPressed);
	}

	private void OnMenuButtonPressed(MenuScreen screen, string buttonName) {
		if (m_state != State.ACTIVE || buttonName != BUTTON_NAME) return;
		if (m_delay > 0) {
			m_timer = 0.0f;
			m_state = State.DELAY;
		}
		else {
			RaiseEvent();
		}
	}
}

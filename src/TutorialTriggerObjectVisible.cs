/*
 * Fires once m_object's screen position enters a centred rectangle covering 75% of the screen's
 * width and height, checked every frame while ACTIVE. It then delays or raises its event like the
 * other tutorial triggers.
 */
using UnityEngine;

public class TutorialTriggerObjectVisible : TutorialTriggerBase {
    public Transform m_object;

    private Camera m_camera;

    private Rect m_searchRect;

    private const float HORIZONTRAL_THRESHOLD = 0.75f;

    private const float VERTICAL_THRESHOLD = 0.75f;

    public override void Awake() {
        base.Awake();
    }

    public override void Start() {
        base.Start();
        m_camera = Camera.main;
		// Example at 1920x1080: x = 960 - 720 = 240, y = 540 - 405 = 135, giving 1440x810; the
		// rect is fixed at Start.
		m_searchRect = new Rect(Screen.width/2 - Screen.width * HORIZONTRAL_THRESHOLD/2, Screen.height/2 - Screen.height * VERTICAL_THRESHOLD/2, Screen.width * HORIZONTRAL_THRESHOLD, Screen.height * VERTICAL_THRESHOLD);
    }

    public override void OnEnable() {
        base.OnEnable();
    }

    public override void OnDisable() {
        base.OnDisable();
    }

    public override void Update() {
        base.Update();
        if (m_state != State.ACTIVE) return;
		// Only the x and y of the projected point are compared with the rectangle.
		if (m_searchRect.Contains(m_camera.WorldToScreenPoint(m_object.position))) {
			if (m_delay > 0) {
                m_timer = 0.0f;
                m_state = State.DELAY;
            }
            else {
                RaiseEvent();
            }
        }
    }
}

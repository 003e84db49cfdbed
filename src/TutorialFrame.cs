/*
 * Drives a tutorial panel inside the GameScreen menu screen: a private state machine slides the
 * panel between two screen heights, fills its label with localized text and shows or hides its
 * button and pointing arrow. Start caches the panel, label, button, arrow and UI camera and
 * prepares the text. Show and Hide choose a state through SetState, which applies that state's
 * visuals at once, and Update advances the two timed slide states each frame. Level load, reset
 * and abort events push the state back to INITIAL, and showing GameScreen again re-applies the
 * arrow and button visibility.
 */
using UnityEngine;
using System;
using System.Collections.Generic;			//Required for dictionaries, arrays

public class TutorialFrame : MonoBehaviour {
	
	/// <summary>
	/// Update moves INITIAL to HIDDEN on the next frame, so a level load or reset also hides the
	/// panel and the arrow through SetState.
	/// </summary>
	private enum State {
		INITIAL,
		HIDDEN,
		APPEARING,
		VISIBLE,
		DISAPPEARING,
		DONE
	}

	//public variables
	public string m_textID = string.Empty;	
	
	//private variables
	private State m_state;

	//private const variables
	private const float APPEAR_DURATION = 0.25f;
	private const float DISAPPEAR_DURATION = 0.25f;
	/// <summary>
	/// Fractions of Screen.width and Screen.height: the panel's x stays at 44% of the width, while
	/// its y runs from 82% of the height at progress 0 to 31% at progress 1.
	/// </summary>
	private const float ANIMATION_X = 0.44f;
	private const float ANIMATION_Y_START = 0.82f;
	private const float ANIMATION_Y_END = 0.31f;

	//private readonly variables
	private string m_text = string.Empty;
	private readonly Color TEXT_HIGHLIGHT_COLOR = new Color(200.0f/255.0f, 1.0f, 68.0f/255.0f);

	//private variables
	private float m_timer;
	/// <summary>
	/// Read only when SetState or OnMenuScreenShown applies visibility, so a change reaches the
	/// button on the next such call.
	/// </summary>
	private bool m_showButton;
	/// <summary>
	/// World-space anchor and offset for the arrow; a null anchor keeps the arrow hidden when the
	/// frame becomes VISIBLE.
	/// </summary>
	private Transform m_arrowTransform;
	private Vector3 m_arrowOffset;

	//private cached references
	private GameObject m_containter;
	private UILabel m_label;
	private UIImageButton m_button;
	private GameObject m_arrow;
	private Camera m_GUICamera;

	//Awake is called when the scripts are being loaded
	public void Awake () {
		
	}
	
	// Use this for initialization at the start of the scene
	public void Start () {
		MenuManager manager = GameObject.FindObjectOfType(typeof(MenuManager)) as MenuManager;
		
		// Without a MenuManager nothing is cached, so the later container, arrow and button checks
		// skip their work.
		if(manager == null) {
			return;
		}
		
		MenuScreen screen = manager.GetScreen("GameScreen");
		m_containter = Utils.FindGameObject(screen.transform, "TutorialFrame", true);
		m_label = m_containter.GetComponentInChildren<UILabel>();
		// Passing true includes inactive children, so the button is found even while hidden; the
		// first match is used, and the frame must hold at least one.
		m_button = m_containter.GetComponentsInChildren<UIImageButton>(true)[0];
		m_arrow = m_containter.transform.FindChild("TutorialArrow").gameObject;

		// An empty or unknown text ID leaves the label text empty when the frame appears.
		if(m_textID != null && m_textID.Length > 0) {
			m_text = StringManager.Instance.GetString(m_textID) ?? string.Empty;

			// Braces mark highlighted spans in NGUI color markup: '{' opens a hex tag for
			// TEXT_HIGHLIGHT_COLOR and '}' becomes '[-]', which returns to the previous color, so
			// 'Tap {here}' becomes 'Tap [hex]here[-]'.
			m_text = m_text.Replace("{", "[" + NGUITools.EncodeColor(TEXT_HIGHLIGHT_COLOR) + "]");
			m_text = m_text.Replace("}", "[-]");
		}

		if(m_arrow) {
			NGUITools.SetActive(m_arrow, false);
		}

		// This camera converts screen points in SetAnimationHeight, and its parent's scale
		// converts offsets in SetArrow.
		m_GUICamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("UI"));
	}

	public void OnDestroy() {
		// Sets the state directly rather than through SetState, then parks the panel at progress 0
		// and hides the arrow.
		m_state = State.HIDDEN;
		
		if(m_containter) {
			SetAnimationHeight(0.0f);
		}

		if(m_arrow) {
			NGUITools.SetActive(m_arrow, false);
		}
	}
	
	public void OnEnable() {
		//Register event handlers
		EventManager.OnLevelLoadingStarted += new EventManager.LevelLoadingStartedEventHandler(OnLevelLoadingStarted);
		EventManager.OnLevelReset += new EventManager.LevelResetEventHandler(OnLevelReset);
		// Level abort shares the reset handler, since both events pass a Level.
		EventManager.OnLevelAborted += new EventManager.LevelAbortedEventHandler(OnLevelReset);
		EventManager.OnMenuScreenShown += new EventManager.MenuScreenShownEventHandler(OnMenuScreenShown);
	}
	
	public void OnDisable() {
		//Unregister event handlers
		EventManager.OnLevelLoadingStarted -= new EventManager.LevelLoadingStartedEventHandler(OnLevelLoadingStarted);
		EventManager.OnLevelReset -= new EventManager.LevelResetEventHandler(OnLevelReset);
		EventManager.OnLevelAborted -= new EventManager.LevelAbortedEventHandler(OnLevelReset);
		EventManager.OnMenuScreenShown -= new EventManager.MenuScreenShownEventHandler(OnMenuScreenShown);
	}

	// Update is called once per frame
	public void Update() {
		switch(m_state) {
		case State.INITIAL:
			SetState(State.HIDDEN);
			break;
		case State.HIDDEN:
			break;
		case State.APPEARING:
			// m_timer counts seconds since SetState zeroed it; at 60 frames per second the 0.25 s
			// slide takes about 15 frames.
			m_timer += Time.deltaTime;

			if(m_containter) {
				SetAnimationHeight(Easing.Apply(0.0f, 1.0f, m_timer, APPEAR_DURATION, EasingType.OUT_QUADRATIC));
			}

			// Entering VISIBLE sets progress to exactly 1, whatever the last eased frame produced.
			if(m_timer >= APPEAR_DURATION) {
				SetState(State.VISIBLE);
			}
			break;
		case State.VISIBLE:
			break;
		case State.DISAPPEARING:
			m_timer += Time.deltaTime;

			if(m_containter) {
				SetAnimationHeight(Easing.Apply(1.0f, 0.0f, m_timer, DISAPPEAR_DURATION, EasingType.IN_QUADRATIC));
			}

			if(m_timer >= DISAPPEAR_DURATION) {
				SetState(State.DONE);
			}
			break;
		case State.DONE:
			break;
		}
	}

	public void Show() {
		// Restarts the slide from any state, even VISIBLE, since SetState zeroes the timer and
		// puts the panel back at progress 0.
		SetState(State.APPEARING);
	}

	public void Hide() {
  		// Only a fully shown panel slides out; from any other state, including midway through
  		// APPEARING, it jumps to DONE and snaps to progress 0.
  		if(m_state == State.VISIBLE) {
			SetState(State.DISAPPEARING);
		} else {
			SetState(State.DONE);
		}
	}

	public bool showButton {
		get {
			return m_showButton;
		}
		set {
			m_showButton = value;
		}
	}

	/// <summary>
	/// An empty name clears the anchor. Otherwise the object is looked up under GameScreen and the
	/// offset is scaled per axis by the UI camera parent's scale, so (0, 50, 0) with scale 0.002
	/// becomes (0, 0.1, 0). The arrow is placed only on entering VISIBLE or on GameScreen being
	/// shown again.
	/// </summary>
	public void SetArrow(string objectName, Vector3 offset = new Vector3()) {
		if(objectName == string.Empty) {
			m_arrowTransform = null;
			m_arrowOffset = Vector3.zero;
		} else {
			MenuManager manager = GameObject.FindObjectOfType(typeof(MenuManager)) as MenuManager;
			MenuScreen screen = manager.GetScreen("GameScreen");
			GameObject go = Utils.FindGameObject(screen.transform, objectName, true);
			m_arrowTransform = go ? go.transform : null;
			m_arrowOffset = offset;
			m_arrowOffset.x *= m_GUICamera.transform.parent.localScale.x;
			m_arrowOffset.y *= m_GUICamera.transform.parent.localScale.y;
			m_arrowOffset.z *= m_GUICamera.transform.parent.localScale.z;
		}
	}
	
	// Event handler for OnLevelLoadingStarted
	private void OnLevelLoadingStarted(int index) {
		m_state = State.INITIAL;
	}

	// Event handler for OnLevelReset and OnLevelAborted
	private void OnLevelReset(Level level) {
		m_state = State.INITIAL;
	}
	
	// Event handler for OnMenuScreenShown
	void OnMenuScreenShown(MenuScreen screen) {
		// Re-applies what SetState set for VISIBLE, APPEARING and DISAPPEARING; in VISIBLE the
		// arrow is also placed again, following an anchor that has moved.
		if(screen.name == "GameScreen") {
			switch(m_state) {
			case State.VISIBLE:
				if(m_arrow) {
					NGUITools.SetActive(m_arrow.gameObject, m_arrowTransform != null);

					if(m_arrowTransform) {
						m_arrow.transform.position = m_arrowTransform.position + m_arrowOffset;
					}
				}

				if(m_button) {
					NGUITools.SetActive(m_button.gameObject, m_showButton);
				}
				break;
			case State.APPEARING:
			case State.DISAPPEARING:
				if(m_button) {
					NGUITools.SetActive(m_button.gameObject, m_showButton);
				}
				break;
			}
		}
	}

	// Private helper methods

	private void SetAnimationHeight(float y) {
		// Maps progress to pixels: with Screen.height 1000, progress 0 gives 820 and 1 gives 310;
		// Mathf.Lerp clamps progress to the 0..1 range.
		y = Screen.height * Mathf.Lerp(ANIMATION_Y_START, ANIMATION_Y_END, y);
		Vector3 outPosition = m_GUICamera.ScreenToWorldPoint(new Vector3(ANIMATION_X*Screen.width, y, m_containter.transform.localPosition.z));
		// Dividing x and y by the camera parent's scale turns the world point into that parent's
		// unscaled units before it becomes a local position; z is not rescaled.
		outPosition.x /= m_GUICamera.transform.parent.localScale.x;
		outPosition.y /= m_GUICamera.transform.parent.localScale.y;
		m_containter.transform.localPosition = outPosition;
	}

	// Private methods

	private void SetState(State state) {
		m_state = state;
		// Every transition restarts the timer that the slide states read in Update.
		m_timer = 0.0f;
		
		switch(m_state) {
		case State.INITIAL:
			if(m_arrow) {
				NGUITools.SetActive(m_arrow, false);
			}
			break;
		case State.HIDDEN:
			if(m_containter) {
				SetAnimationHeight(0.0f);
			}

			if(m_arrow) {
				NGUITools.SetActive(m_arrow, false);
			}
			break;
		case State.APPEARING:
			if(m_containter) {
				// Text and button are applied as the slide begins; the arrow stays hidden until
				// the panel is fully shown.
				m_label.text = m_text;
				SetAnimationHeight(0.0f);

				if(m_button) {
					NGUITools.SetActive(m_button.gameObject, m_showButton);
				}
			}

			if(m_arrow) {
				NGUITools.SetActive(m_arrow, false);
			}
			break;
		case State.VISIBLE:
			if(m_arrow) {
				// The arrow shows only when SetArrow found an anchor, and it is placed once here,
				// not every frame.
				NGUITools.SetActive(m_arrow.gameObject, m_arrowTransform != null);

				if(m_arrowTransform) {
					m_arrow.transform.position = m_arrowTransform.position + m_arrowOffset;
				}
			}

			if(m_containter) {
				SetAnimationHeight(1.0f);

				if(m_button) {
					NGUITools.SetActive(m_button.gameObject, m_showButton);
				}
			}
			break;
		case State.DISAPPEARING:
			// The arrow hides at once while Update slides the panel out.
			if(m_arrow) {
				NGUITools.SetActive(m_arrow, false);
			}
			break;
		case State.DONE:
			if(m_containter) {
				SetAnimationHeight(0.0f);

				if(m_button) {
					NGUITools.SetActive(m_button.gameObject, m_showButton);
				}
			}
			break;
		}
	}
}

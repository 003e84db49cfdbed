/*
 * Runs one tutorial step as a state machine driven by child trigger components. Awake gathers the
 * triggers on the ShowTriggers, HideTriggers and AbortTriggers children, and OnEnable subscribes
 * Show, Hide and Abort to their fired events. INITIAL arms the show and abort triggers; a fired
 * show trigger moves to SHOWING, which swaps show triggers for hide triggers, opens the
 * TutorialFrame on the same object and applies the camera, sound and storm options, and a fired
 * hide trigger then moves to HIDDEN. Abort, or an earlier storm award recorded in the profile,
 * lands in DISABLED, which Reset keeps.
 */
using UnityEngine;
using System.Collections.Generic;			//Required for dictionaries, arrays

public class TutorialMessage : MonoBehaviour {
	
	private enum State {
		INITIAL,
		SHOWING,
		HIDDEN,
		DISABLED
	}
	
	// public variables
	public bool m_lockCamera;
	public Transform m_cameraTarget;
	public float m_cameraZoom = -1.0f;
	public float m_cameraAnimationTime = 0.5f;
	public bool m_enablePan;
	public bool m_enableZoom;
	/// <summary>
	/// When set, Start disables this message once the profile records the storm tutorial as shown,
	/// and SHOWING records it and adds storms.
	/// </summary>
	public bool m_awardLightningStorms;
	/// <summary>
	/// Name of a GameScreen object handed to TutorialFrame.SetArrow on SHOWING; an empty name
	/// clears the arrow.
	/// </summary>
	public string m_HUDArrowObject = string.Empty;
	public Vector3 m_HUDArrowOffset = Vector3.zero;
	public AudioClip m_showSound;
	public AudioClip m_hideSound;
	
	// private variables
	private State m_state;
	
	// private more variables
	private List<TutorialTriggerBase> m_showTriggers;
	private List<TutorialTriggerBase> m_hideTriggers;
	private List<TutorialTriggerBase> m_abortTriggers;
	private GameObject m_visual;
	private TutorialFrame m_frame;
	private CameraController m_camera;

	/// <summary>
	/// Added to the profile's storm count each time a storm-awarding message enters SHOWING.
	/// </summary>
	private const int LIGHTNING_STORMS_AWARDED_NUM = 2;
	
	// Awake
	public void Awake() {
		// Find visual
		Transform transform = this.transform.FindChild("Visuals");
		
		if(transform != null) {
			// The Visuals child starts inactive and is active only while SHOWING.
			m_visual = transform.gameObject;
			m_visual.SetActive(false);
		}
		
		// Find tutorial frame
		m_frame = gameObject.GetComponent<TutorialFrame>();
		
		// Find show triggers
		m_showTriggers = new List<TutorialTriggerBase>();
		
		transform = this.transform.FindChild("ShowTriggers");
		
		if(transform != null) {
			// GetComponents reads only the ShowTriggers object itself, not its descendants.
			m_showTriggers.AddRange(transform.gameObject.GetComponents<TutorialTriggerBase>());
		}

		// Find hide triggers
		m_hideTriggers = new List<TutorialTriggerBase>();
		
		transform = this.transform.FindChild("HideTriggers");
		
		if(transform != null) {
			m_hideTriggers.AddRange(transform.gameObject.GetComponents<TutorialTriggerBase>());
		}

		// transform still points at HideTriggers; a tap-gesture trigger on it or any child gives
		// the frame a button.
		if(m_frame != null && transform != null) {
			m_frame.showButton = transform.GetComponentInChildren<TutorialTriggerTapGesture>() != null;
		}

		// Find abort triggers
		m_abortTriggers = new List<TutorialTriggerBase>();
		
		transform = this.transform.FindChild("AbortTriggers");
		
		if(transform != null) {
			m_abortTriggers.AddRange(transform.gameObject.GetComponents<TutorialTriggerBase>());
		}

		// Camera options in SetState need this controller to exist whenever lock, target, pan or
		// zoom is set.
		m_camera = GameObject.FindObjectOfType(typeof(CameraController)) as CameraController;

		if(gameObject.GetComponent<AudioSource>() == null) {
			// Provides the AudioSource that OnEnable registers and PlayOneShot uses.
			gameObject.AddComponent<AudioSource>();
		}
	}

	// Use this for initialization
	public void Start() {
		if(m_awardLightningStorms && Profile.Instance.player.lightningStormTutorialShown) {
			SetState(State.DISABLED);
		} else {
			SetState(State.INITIAL);
		}
	}
	
	// OnEnable
	public void OnEnable() {
		// OnEnable follows Awake, so the lists exist; one method handles every trigger in a list.
		foreach(TutorialTriggerBase trigger in m_showTriggers) {
			trigger.OnTriggerFired += new TutorialTriggerBase.TriggerFiredEventHandler(Show);
		}
		
		foreach(TutorialTriggerBase trigger in m_hideTriggers) {
			trigger.OnTriggerFired += new TutorialTriggerBase.TriggerFiredEventHandler(Hide);
		}

		foreach(TutorialTriggerBase trigger in m_abortTriggers) {
			trigger.OnTriggerFired += new TutorialTriggerBase.TriggerFiredEventHandler(Abort);
		}

		// The AudioSource is registered with SoundManager here and released in OnDisable.
		SoundManager.Instance.RegisterEffectSource(audio);
	}
	
	// OnDisable
	public void OnDisable() {
		foreach(TutorialTriggerBase trigger in m_showTriggers) {
			trigger.OnTriggerFired -= new TutorialTriggerBase.TriggerFiredEventHandler(Show);
		}
		
		foreach(TutorialTriggerBase trigger in m_hideTriggers) {
			trigger.OnTriggerFired -= new TutorialTriggerBase.TriggerFiredEventHandler(Hide);
		}

		foreach(TutorialTriggerBase trigger in m_abortTriggers) {
			trigger.OnTriggerFired -= new TutorialTriggerBase.TriggerFiredEventHandler(Abort);
		}

		SoundManager.Instance.ReleaseEffectSource(audio);
	}

	// Public methods

	// Reset the tutorial
	public void Reset() {
		// Keep disabled
		if(m_state == State.DISABLED) {
			return;
		}

		// Re-entering INITIAL only resets and re-arms triggers; it does not hide the frame or
		// unlock the camera.
		SetState(State.INITIAL);
	}

	// Show the tutorial (through a trigger)
	public void Show(TutorialTriggerBase trigger) {
		// Ignored outside INITIAL, so a second show trigger firing does nothing.
		if(m_state == State.INITIAL) {
			SetState(State.SHOWING);
		}
	}
	
	// Hide the tutorial (through a trigger)
	public void Hide(TutorialTriggerBase trigger) {
		if(m_state == State.SHOWING) {
			SetState(State.HIDDEN);
		}
	}

	// Abort the tutorial (through a trigger)
	public void Abort(TutorialTriggerBase trigger) {
		// Aborts from any state, even before showing; Reset cannot undo it. A message aborted
		// while SHOWING gives back the camera it locked.
		if(m_state == State.SHOWING && m_lockCamera) {
			m_camera.locked = false;
		}
		SetState(State.DISABLED);
		// Raised on every call, even when the message was already DISABLED.
		EventManager.RaiseOnTutorialMessageAborted(this);
	}
		
	// Update is called once per frame
	public void Update() {
	}
	
	// Properties

	public bool awardLightningStorms {
		get {
			return m_awardLightningStorms;
		}
	}

	public bool log {
		get {
			// True when a TutorialFrame shares this GameObject.
			return m_frame != null;
		}
	}
	
	// Private methods
	
	private void SetState(State state) {
		m_state = state;
		
		switch(m_state) {
		case State.INITIAL:
			foreach(TutorialTriggerBase trigger in m_showTriggers) {
				// Reset comes before Activate because Activate only leaves the trigger's INITIAL
				// state; hide triggers are reset but stay unarmed until SHOWING.
				trigger.Reset();
				trigger.Activate();
			}
			
			foreach(TutorialTriggerBase trigger in m_hideTriggers) {
				trigger.Reset();
			}

			foreach(TutorialTriggerBase trigger in m_abortTriggers) {
				trigger.Reset();
				trigger.Activate();
			}
			break;
		case State.SHOWING:
			
			// See if we have a hide trigger with a button
			Transform transform = this.transform.FindChild("HideTriggers");
			
			if(transform != null && m_frame != null) {
				// Refreshes the frame's button choice from the current HideTriggers children.
				m_frame.showButton = transform.GetComponentInChildren<TutorialTriggerTapGesture>() != null;
			}
			
			if(m_frame != null) {
				// The arrow anchor is set before m_frame.Show, so it is in place when the frame
				// reaches VISIBLE.
				m_frame.SetArrow(m_HUDArrowObject, m_HUDArrowOffset);
			}

			// Award lightning storms
			if(m_awardLightningStorms) {
				Profile.Instance.player.lightningStormTutorialShown = true;
				// Adds 2 storms, so a count of 3 becomes 5.
				Profile.Instance.lightningStorms.count += LIGHTNING_STORMS_AWARDED_NUM;
			}
		
			// Deactivate show triggers and activate hide triggers
			foreach(TutorialTriggerBase trigger in m_showTriggers) {
				// Deactivate puts triggers in DONE, which Activate cannot leave until Reset.
				trigger.Deactivate();
			}
			
			foreach(TutorialTriggerBase trigger in m_hideTriggers) {
				trigger.Activate();
			}
		
			if(m_frame != null) {
				m_frame.Show();

				// Audio playback
				if(m_showSound != null) {
					// The show sound plays only when a frame exists.
					audio.PlayOneShot(m_showSound);
				}
			}
		
			if(m_visual != null) {
				m_visual.SetActive(true);
			}
		
			// Each camera option applies only when set; pan and zoom enabled here are not turned
			// off again by this class.
			if(m_lockCamera) {
				m_camera.locked = true;
			}
		
			if(m_cameraTarget != null) {
				m_camera.Animate(m_cameraTarget.position, m_cameraZoom, m_cameraAnimationTime, EasingType.IN_OUT_QUADRATIC);
			}
		
			if(m_enablePan) {
				m_camera.panEnabled = true;
			}
		
			if(m_enableZoom) {
				m_camera.zoomEnabled = true;
			}
			
			// Raised after the frame, visuals and camera are all updated.
			EventManager.RaiseOnTutorialMessageShown(this);
			break;
		case State.HIDDEN:

			// All three trigger lists go quiet, so nothing fires again until Reset.
			foreach(TutorialTriggerBase trigger in m_showTriggers) {
				trigger.Deactivate();
			}
			
			foreach(TutorialTriggerBase trigger in m_hideTriggers) {
				trigger.Deactivate();
			}

			foreach(TutorialTriggerBase trigger in m_abortTriggers) {
				trigger.Deactivate();
			}

			if(m_frame != null) {
				// The frame slides out only if it already reached VISIBLE; otherwise it snaps
				// away.
				m_frame.Hide();

				// Audio playback
				if(m_hideSound != null) {
					audio.PlayOneShot(m_hideSound);
				}
			}

			if(m_visual != null) {
				m_visual.SetActive(false);
			}
		
			if(m_lockCamera) {
				// Unlocks only if this message locked the camera.
				m_camera.locked = false;
			}
			
			EventManager.RaiseOnTutorialMessageHidden(this);
			break;
		// Unlike HIDDEN, plays no sound, raises no event and leaves the camera lock as it is;
		// Abort unlocks before arriving here.
		case State.DISABLED:
			foreach(TutorialTriggerBase trigger in m_showTriggers) {
				trigger.Deactivate();
			}
			
			foreach(TutorialTriggerBase trigger in m_hideTriggers) {
				trigger.Deactivate();
			}
			
			foreach(TutorialTriggerBase trigger in m_abortTriggers) {
				trigger.Deactivate();
			}
			
			if(m_frame != null) {
				m_frame.Hide();
			}
			
			if(m_visual != null) {
				m_visual.SetActive(false);
			}

			break;
		}
	}
}

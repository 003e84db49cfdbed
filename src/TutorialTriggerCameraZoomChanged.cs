/*
 * Fires its tutorial trigger when the camera reports a matching zoom while armed, at once or after
 * m_delay through the base class Update.
 */
using UnityEngine;

public class TutorialTriggerCameraZoomChanged : TutorialTriggerBase {
	
	// Public variables

	public float m_zoomLevel;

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
		
		EventManager.OnCameraZoomed += new EventManager.CameraZoomedEventHandler(OnCameraZoomed);
	}
	
	// OnDisable
	public override void OnDisable() {
		base.OnDisable();

		EventManager.OnCameraZoomed -= new EventManager.CameraZoomedEventHandler(OnCameraZoomed);
	}
	
	// Event handlers

	private void OnCameraZoomed(CameraController camera, float zoomValue) {
		if(m_state == State.ACTIVE) {
			// A negative m_zoomLevel accepts any zoom; otherwise the match is exact, so 2.0 fires
			// only on a reported 2.0, not on 1.99.
			if(m_zoomLevel < 0.0f || m_zoomLevel == zoomValue) {
				if(m_delay > 0.0f) {
					m_timer = 0.0f;
					m_state = State.DELAY;
				} else {
					RaiseEvent();
				}
			}
		}
	}
}

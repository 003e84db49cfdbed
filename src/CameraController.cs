/*
 * Drives a top-down game camera built from two transforms: m_panTransform slides over the floor
 * plane at y = 0 and m_zoomTransform moves along its local z to zoom. Update runs a three-state
 * machine. IDLE watches for a double tap, MOVING_GAME_ELEMENT auto-pans while an element is
 * dragged near a screen edge, and ANIMATING eases position and zoom toward targets set by Animate.
 * Level and element events from EventManager switch the states, and two-finger drags call Pan.
 * Both Pan and SetZoom test the zoom transform against frustum planes captured once in Awake, and
 * pull the view back if it falls outside them.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{   
	/// <summary>
	/// The order matters: the numeric values IN = 0, OUT = 1 and CINEMATICS = 2 index
	/// ZOOM_LEVEL_VALUE.
	/// </summary>
	public enum ZoomLevel
	{
		IN,
		OUT,
		CINEMATICS
	}
	
	private enum State
	{
		IDLE,
		MOVING_GAME_ELEMENT,
		ANIMATING
	}
	
	/// <summary>
	/// Public fields are set in the inspector; m_zoomMin is rescaled in Awake before it is used.
	/// </summary>
	public  bool            		m_panEnabled = true;
	public  bool            		m_zoomEnabled = true;
	public  float           		m_zoomMin = -25f;
	public  float           		m_zoomMax = 15f;
	public  bool            		m_startZoomedIn;
	public  Transform       		m_panTransform;
	public  Transform       		m_zoomTransform;
	private State           		m_state;
	private ZoomLevel       		m_zoomLevel = ZoomLevel.OUT;
	private bool            		m_locked;
	/// <summary>
	/// Normalized zoom in [0, 1], where 0 maps to m_zoomMin and 1 maps to m_zoomMax in SetZoom.
	/// </summary>
	private float           		m_zoom;
	private Plane           		m_floorPlane = new Plane(Vector3.up, Vector3.zero);
	/// <summary>
	/// Filled once in Awake from the starting camera pose and never recomputed, so later checks
	/// compare against that initial view.
	/// </summary>
	private Plane[]         		m_frustum;
	private Ray[]           		m_frustumRays;
	/// <summary>
	/// Floor-level corners of the screen, recomputed by UpdateFrustumCorners at the zoom
	/// transform's height. Index order is bottom-left, bottom-right, top-left, top-right.
	/// </summary>
	private Vector3[]       		m_frustumCorners;
	private Vector3         		m_animationSourcePosition;
	private Vector3        			m_animationTargetPosition;
	private float           		m_animationSourceZoom;
	private float           		m_animationTargetZoom;
	private float           		m_animationDuration;
	private float           		m_animationTimer;
	private EasingType      		m_animationEasingType;
	private GameElement     		m_manipulatedElement;
	/// <summary>
	/// The last significant move direction of the held element, normalized or zero. Update clears
	/// it every frame, so auto-pan needs fresh move events.
	/// </summary>
	private Vector3         		m_manipulatedElementDelta;
	private Camera          		m_guiCamera;
	private Vector3         		m_autoPanScreenPos = Vector3.zero;
	private Vector2         		m_autoPanDelta = Vector2.zero;
	
	/// <summary>
	/// Zoom targets for IN, OUT and CINEMATICS. IN = 1.0 is the m_zoomMax end and CINEMATICS = 0.0
	/// is the m_zoomMin end.
	/// </summary>
	private static readonly float[] ZOOM_LEVEL_VALUE = new float[] { 1.0f, 0.3f, 0.0f };

	private const float FRUSTUM_TOP_OFFSET = -15.0f;
	private const float INTRO_CINEMATIC_DURATION = 3.5f;
	private const float OUTRO_CINEMATIC_DURATION = 3.5f;
	private const float DOUBLE_TAP_ZOOM_DURATION = 0.5f;
	private const float AUTO_PAN_THRESHOLD_X = 0.1f;
	private const float AUTO_PAN_THRESHOLD_Y = 0.15f;
	private const float AUTO_PAN_STEP = 1.0f;
	private const float MANIPULATED_ELEMENT_VELOCITY_THRESHOLD = 0.02f;
	
	public void Awake()
	{
		float intersection;
		Ray ray;
		Vector3 screenCenter;
		
		// Find the floor point under the screen center, then shift the pan transform by that
		// amount so the world origin starts centered.
		ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));
		m_floorPlane.Raycast(ray, out intersection);
		screenCenter = ray.GetPoint(intersection);
		m_panTransform.position -= screenCenter - Vector3.zero;
				
		// Divides by 1.0 - 0.3 = 0.7, so the default -25 becomes about -35.71. The zoom transform
		// then starts at -35.71 + -15 = about -50.71.
		m_zoomMin /= (ZOOM_LEVEL_VALUE[0] - ZOOM_LEVEL_VALUE[1]);
		m_zoomTransform.localPosition = new Vector3(m_zoomTransform.localPosition.x, 
													m_zoomTransform.localPosition.y, 
													m_zoomMin + FRUSTUM_TOP_OFFSET);

		m_frustum = GeometryUtility.CalculateFrustumPlanes(Camera.main);
		m_frustumRays = new Ray[4];
		m_frustumCorners = new Vector3[4];
		
		// Rays through the four screen corners. They are fixed here and later intersected with a
		// horizontal plane in UpdateFrustumCorners.
		m_frustumRays[0] = Camera.main.ScreenPointToRay(new Vector3(0, 0, 0));
		m_frustumRays[1] = Camera.main.ScreenPointToRay(new Vector3(Screen.width, 0, 0));
		m_frustumRays[2] = Camera.main.ScreenPointToRay(new Vector3(0, Screen.height, 0));
		m_frustumRays[3] = Camera.main.ScreenPointToRay(new Vector3(Screen.width, Screen.height, 0));
	}
	
	public void Start()
	{
		m_guiCamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("UI"));
	}

	public void OnEnable()
	{		
		// Each subscription here is removed in OnDisable, so a disabled camera ignores level,
		// element and gesture events.
		EventManager.OnLevelStarted += new EventManager.LevelStartedEventHandler(OnLevelStarted);
		EventManager.OnLevelWon += new EventManager.LevelWonEventHandler(OnLevelWon);
		EventManager.OnGameElementGrabbed += new EventManager.GameElementGrabbedEventHandler(OnGameElementGrabbed);
		EventManager.OnGameElementReleased += new EventManager.GameElementReleasedEventHandler(OnGameElementReleased);
		EventManager.OnGameElementMoved += new EventManager.GameElementMovedEventHandler(OnGameElementMoved);
		
		FingerGestures.OnTwoFingerDragMove += FingerGestures_OnTwoFingerDragMove;
	}
	
	public void OnDisable()
	{
		EventManager.OnLevelStarted -= new EventManager.LevelStartedEventHandler(OnLevelStarted);
		EventManager.OnLevelWon -= new EventManager.LevelWonEventHandler(OnLevelWon);
		EventManager.OnGameElementGrabbed -= new EventManager.GameElementGrabbedEventHandler(OnGameElementGrabbed);
		EventManager.OnGameElementReleased -= new EventManager.GameElementReleasedEventHandler(OnGameElementReleased);
		EventManager.OnGameElementMoved -= new EventManager.GameElementMovedEventHandler(OnGameElementMoved);
		
		FingerGestures.OnTwoFingerDragMove -= FingerGestures_OnTwoFingerDragMove;
	}

	public void Update()
	{
		switch (m_state)
		{
		case State.IDLE:
			if (Input.touchCount > 0) 
			{
				// A double tap counts only when the second tap's touch ends.
				// FingerGestures_OnDoubleTap then checks state, lock and UI hits again.
				if (Input.GetTouch(0).tapCount == 2) 
				{
					if (Input.GetTouch(0).phase == TouchPhase.Ended) 
					{
						FingerGestures_OnDoubleTap(Input.GetTouch(0).position);
					}
				}
			}
			break;
		
		case State.MOVING_GAME_ELEMENT:
			// Auto-pan runs only while zoomed IN. Otherwise the cached values are zeroed.
			if (m_panEnabled && m_zoomLevel == ZoomLevel.IN)
			{
				m_autoPanScreenPos = Camera.main.WorldToScreenPoint(m_manipulatedElement.position);
				m_autoPanDelta = Vector2.zero;
				
				//
				// Lots of magic numbers here to adjust the game element's threshold as it nears 
				// the edge of the screen.
				//
				
				if (m_autoPanScreenPos.x <= AUTO_PAN_THRESHOLD_X * Screen.width &&
					m_manipulatedElementDelta.x < -0.5f)
				{
					m_autoPanDelta.x = AUTO_PAN_STEP * Screen.width * Time.deltaTime;
				}
				else if (m_autoPanScreenPos.x >= (1.0f - AUTO_PAN_THRESHOLD_X) * Screen.width &&
						 m_manipulatedElementDelta.x > 0.5f)
				{
					m_autoPanDelta.x = -AUTO_PAN_STEP * Screen.width * Time.deltaTime;
				}
				
				// World z movement is matched against screen y, assuming the camera looks down
				// with z pointing up the screen.
				if (m_autoPanScreenPos.y <= AUTO_PAN_THRESHOLD_Y * Screen.height &&
					m_manipulatedElementDelta.z < -0.5f)
				{
					m_autoPanDelta.y = AUTO_PAN_STEP * Screen.height * Time.deltaTime;
				}
				else if (m_autoPanScreenPos.y >= (1.0f - AUTO_PAN_THRESHOLD_Y) * Screen.height &&
						 m_manipulatedElementDelta.z > 0.5f)
				{
					m_autoPanDelta.y = -AUTO_PAN_STEP * Screen.height * Time.deltaTime;
				}
				
				if (m_autoPanDelta != Vector2.zero)
				{
					Pan(m_autoPanScreenPos, m_autoPanDelta);
				}
				
				m_manipulatedElementDelta = Vector3.zero;
			}
			else
			{
				m_autoPanScreenPos = Vector3.zero;
				m_autoPanDelta = Vector2.zero;
			}
			break;
			
		case State.ANIMATING:
			// The eased value is sampled before the timer advances, so the first animated frame
			// sits exactly at the source.
			m_panTransform.position = Easing.Apply(m_animationSourcePosition,
												   m_animationTargetPosition,
												   m_animationTimer,
												   m_animationDuration, 
												   m_animationEasingType); 
			SetZoom(Easing.Apply(m_animationSourceZoom,
								 m_animationTargetZoom,
							     m_animationTimer, 
							     m_animationDuration, 
							     m_animationEasingType));
			m_animationTimer += Time.deltaTime; 
			
			// Snap to the exact targets to remove any overshoot from the last frame. A still-held
			// element resumes MOVING_GAME_ELEMENT.
			if (m_animationTimer >= m_animationDuration)
			{
				m_panTransform.position = m_animationTargetPosition;
				SetZoom(m_animationTargetZoom);
				if (m_manipulatedElement == null) 
				{
					m_state = State.IDLE;
				}
				else
				{
					m_state = State.MOVING_GAME_ELEMENT;
				}
			}
			break;
		}
	}
	
	public void OnDrawGizmosSelected()
	{
	}
	
	/// <summary>
	/// Schedules an eased move so that targetPos ends at the screen center. A negative targetZoom
	/// keeps the current zoom, and any other value is clamped to [0, 1]. Update carries the
	/// animation out while in ANIMATING.
	/// </summary>
	public void Animate(Vector3		targetPos,
					    float 		targetZoom = -1.0f,
					    float		duration = 1.0f,
					    EasingType  easingType = EasingType.IN_OUT_QUADRATIC)
	{
		float intersection;
		Ray ray;
		Vector3 screenCenter;
		
		// For example, if the screen center hits (5, 0, 3) and the target is the origin, the pan
		// transform's target is its position minus (5, 0, 3).
		ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));
		m_floorPlane.Raycast(ray, out intersection);
		screenCenter = ray.GetPoint(intersection);
		
		targetPos.y = 0.0f;
		m_animationTargetPosition = m_panTransform.position - (screenCenter - targetPos);
		m_animationSourceZoom = m_zoom;
		m_animationTargetZoom = (targetZoom >= 0.0f ? Mathf.Clamp01(targetZoom) : m_zoom);
		m_animationSourcePosition = m_panTransform.position;
		m_animationDuration = duration;
		m_animationEasingType = easingType;
		m_animationTimer = 0.0f;
		
		m_state = State.ANIMATING;
	}

	/// <summary>
	/// When true, two-finger panning and double-tap zoom are ignored. OnLevelWon sets it.
	/// </summary>
	public bool locked
	{
		get
		{
			return m_locked;
		}
		set
		{
			m_locked = value;
		}
	}
	
	public bool panEnabled
	{
		get
		{
			return m_panEnabled;
		}
		set
		{
			m_panEnabled = value;
		}
	}
	
	public bool zoomEnabled
	{
		get
		{
			return m_zoomEnabled;
		}
		set
		{
			m_zoomEnabled = value;
		}
	}
	
	public float zoom
	{
		get
		{
			return m_zoom;
		}
	}
	
	public ZoomLevel zoomLevel
	{
		get
		{
			return m_zoomLevel;
		}
	}
	
	private void OnLevelStarted(Level level)
	{
		m_manipulatedElement = null;
		m_manipulatedElementDelta = Vector3.zero;
		// The zoom value starts at the CINEMATICS end (0). The transform itself only moves once
		// Update's ANIMATING branch calls SetZoom.
		m_zoomLevel = m_startZoomedIn ? ZoomLevel.IN : ZoomLevel.OUT;
		m_zoom = ZOOM_LEVEL_VALUE[(int)ZoomLevel.CINEMATICS];
		
		Animate(Vector3.zero, ZOOM_LEVEL_VALUE[(int)m_zoomLevel], INTRO_CINEMATIC_DURATION, EasingType.OUT_QUADRATIC);
	}
	
	private void OnLevelWon(Level level)
	{
		// Locks input, then pulls back to the origin at cinematic zoom over 3.5 s.
		locked = true;
		Animate(Vector3.zero, ZOOM_LEVEL_VALUE[(int)ZoomLevel.CINEMATICS], OUTRO_CINEMATIC_DURATION, EasingType.OUT_QUADRATIC);
	}
	
	void OnGameElementGrabbed(GameElement element)
	{
		m_manipulatedElement = element;
		m_manipulatedElementDelta = Vector3.zero;
		
		// A running animation is not interrupted. When it finishes, Update reads
		// m_manipulatedElement to choose the next state.
		if (m_state != State.ANIMATING)
		{
			m_state = State.MOVING_GAME_ELEMENT;
		}
	}
	
	void OnGameElementReleased(GameElement element)
	{
		m_manipulatedElement = null;
		m_manipulatedElementDelta = Vector3.zero;
		
		if (m_state != State.ANIMATING)
		{
			m_state = State.IDLE;
		}
	}
	
	void OnGameElementMoved(GameElement element, Vector3 delta)
	{
		if (element == m_manipulatedElement)
		{
			// Moves shorter than 0.02 count as still. Longer moves are normalized so Update's ±0.5
			// checks test direction only. For example, (0.1, 0, 0.01) becomes about (0.995, 0,
			// 0.0995), which triggers only the x auto-pan.
			if (delta.magnitude >= MANIPULATED_ELEMENT_VELOCITY_THRESHOLD) {
				m_manipulatedElementDelta = delta.normalized;
			}
			else 
			{
				m_manipulatedElementDelta = Vector3.zero;
			}
		}
	}

    void FingerGestures_OnTwoFingerDragMove(Vector2 fingerPos, Vector2 delta)
    {
		// Manual panning works only when idle, unlocked, pan-enabled and zoomed IN.
		if (m_state != State.IDLE || m_locked || !m_panEnabled || m_zoomLevel != ZoomLevel.IN)
		{
			return;
		}
		
		Pan(fingerPos, delta);
    }
	
	void FingerGestures_OnDoubleTap(Vector2 fingerPos)
	{
		if (m_state != State.IDLE || m_locked || !m_zoomEnabled)
		{
			return;
		}
		
		// A tap that lands on any enabled, active UI collider within 100 units is left to the UI
		// and does not zoom.
		if (m_guiCamera)
		{
			Ray ray = m_guiCamera.ScreenPointToRay(fingerPos);
			RaycastHit[] hits = Physics.RaycastAll(ray, 100, 1 << LayerMask.NameToLayer("UI"));
	        foreach (RaycastHit hit in hits)
	        {
				if (hit.collider.enabled && hit.collider.gameObject.activeSelf) 
				{
					return;
				}
			}
		}
		
		Ray playRay = Camera.main.ScreenPointToRay(new Vector3(fingerPos.x, fingerPos.y, 0));
		float intersection;
		m_floorPlane.Raycast(playRay, out intersection);
		Vector3 playPos = playRay.GetPoint(intersection);
		
		// IN toggles to OUT, and any other level, including CINEMATICS, goes to IN.
		m_zoomLevel = (m_zoomLevel == ZoomLevel.IN ? ZoomLevel.OUT : ZoomLevel.IN);
		if (m_zoomLevel == ZoomLevel.IN) 
		{
			// Zooming in centers on the tapped floor point, while zooming out recenters on the
			// origin.
			Animate(playPos, ZOOM_LEVEL_VALUE[(int)m_zoomLevel], DOUBLE_TAP_ZOOM_DURATION, EasingType.IN_OUT_QUADRATIC);
		}
		else
		{
			Animate(Vector3.zero, ZOOM_LEVEL_VALUE[(int)m_zoomLevel], DOUBLE_TAP_ZOOM_DURATION, EasingType.IN_OUT_QUADRATIC);
		}
		
		EventManager.RaiseOnCameraZoomed(this, ZOOM_LEVEL_VALUE[(int)m_zoomLevel]);
		
		return;
	}
	
	/// <summary>
	/// Converts a screen-space drag into floor movement. It raycasts the current and previous
	/// finger positions onto y = 0 and moves the pan transform by the opposite of their difference,
	/// so the floor follows the finger.
	/// </summary>
	private void Pan(Vector2 fingerPos, Vector2 delta)
	{	
		float intersection;
		
		Ray ray = Camera.main.ScreenPointToRay(new Vector3(fingerPos.x, fingerPos.y, 0));
		m_floorPlane.Raycast(ray, out intersection);
		Vector3 fingerPlanePos = ray.GetPoint(intersection);
		
		ray = Camera.main.ScreenPointToRay(new Vector3(fingerPos.x - delta.x, fingerPos.y - delta.y, 0));
		m_floorPlane.Raycast(ray, out intersection);
		Vector3 lastFingerPlanePos = ray.GetPoint(intersection);
		
		Vector3 v = fingerPlanePos - lastFingerPlanePos;
		m_panTransform.position -= v;
		
		//
		// If the new view frustum isn't visible anymore, push it back into view.
		//
		
		if (!GeometryUtility.TestPlanesAABB(m_frustum, 
											new Bounds(m_zoomTransform.position, 
													   Vector3.one * 0.1f))) 
		{
			m_panTransform.position += v;
		}
		
		EventManager.RaiseOnCameraPanned(this);
	}

	/// <summary>
	/// Clamps the zoom to [0, 1] and places the zoom transform along local z with a linear ease of
	/// unit duration between m_zoomMin and m_zoomMax. Corners are refreshed before the containment
	/// test so GetClosestPointOnFrustum sees the new height.
	/// </summary>
	private void SetZoom(float zoom)
	{
		m_zoom = Mathf.Clamp01(zoom);
		
		Vector3 position = Vector3.zero;
		position.z = Easing.Apply(m_zoomMin, m_zoomMax, m_zoom, 1.0f, EasingType.LINEAR);
		m_zoomTransform.localPosition = position;
		
		UpdateFrustumCorners();
		
		//
		// If the zoomed out view frustum isn't visible anymore, push it back into view.
		//
				
		if (!GeometryUtility.TestPlanesAABB(m_frustum, 	
											new Bounds(m_zoomTransform.position, 
													   Vector3.one * 0.1f)))
		{
			position = GetClosestPointOnFrustum(m_zoomTransform.position);
			// Moves the pan transform so the zoom transform lands on the nearest edge point,
			// backing off along forward by the current local z.
			m_panTransform.position = position - (m_zoomTransform.forward * m_zoomTransform.localPosition.z);
		}
	}
	
	private void UpdateFrustumCorners()
	{
		float intersection;
		
		// A horizontal plane at the zoom transform's current height, so the corners move as zoom
		// changes.
		Plane plane = new Plane(Vector3.up, m_zoomTransform.position);
		
		plane.Raycast(m_frustumRays[0], out intersection);
		m_frustumCorners[0] = m_frustumRays[0].GetPoint(intersection);

		plane.Raycast(m_frustumRays[1], out intersection);		
		m_frustumCorners[1] = m_frustumRays[1].GetPoint(intersection);
		
		plane.Raycast(m_frustumRays[2], out intersection);		
		m_frustumCorners[2] = m_frustumRays[2].GetPoint(intersection);
		
		plane.Raycast(m_frustumRays[3], out intersection);	
		m_frustumCorners[3] = m_frustumRays[3].GetPoint(intersection);
	}
	
	/// <summary>
	/// Returns the point nearest to p on the four edges of the corner quad: bottom, right, left and
	/// top. Ties keep the earlier edge.
	/// </summary>
	private Vector3 GetClosestPointOnFrustum(Vector3 p)
	{
		float length;
		float minLength = float.PositiveInfinity;
		Vector3 closestPoint = Vector3.zero; 

		Vector3 point;
		
		point = GetClosestPointOnLine(m_frustumCorners[0], m_frustumCorners[1], p);
		length = (point - p).magnitude;
		if (length < minLength)
		{
			minLength = length;
			closestPoint = point;
		}
		
		point = GetClosestPointOnLine(m_frustumCorners[1], m_frustumCorners[3], p);
		length = (point - p).magnitude;
		if (length < minLength)
		{
			minLength = length;
			closestPoint = point;
		}
		
		point = GetClosestPointOnLine(m_frustumCorners[2], m_frustumCorners[0], p);
		length = (point - p).magnitude;
		if (length < minLength)
		{
			minLength = length;
			closestPoint = point;
		}
		
		point = GetClosestPointOnLine(m_frustumCorners[3], m_frustumCorners[2], p);
		length = (point - p).magnitude;
		if (length < minLength)
		{
			minLength = length;
			closestPoint = point;
		}
		
		return closestPoint;
	}
	
	/// <summary>
	/// Projects p onto segment ab and clamps the result to the endpoints. For example, with a = (0,
	/// 0, 0), b = (10, 0, 0) and p = (4, 0, 3), t = 4 and the result is (4, 0, 0). When p = (-2, 0,
	/// 0), t is negative and the result is a. If a equals b, t is 0 and a is returned.
	/// </summary>
	private Vector3 GetClosestPointOnLine(Vector3 a, Vector3 b, Vector3 p)
	{
		Vector3 vap = p - a;
		Vector3 vab = (b - a).normalized;
		float ab = (b - a).magnitude; 
		
		float t = Vector3.Dot(vab, vap);
		
		if (t < 0) 
		{
			return a;
		}
		else if (t > ab)
		{
			return b;
		}
		
		vab *= t; 
		return a + vab;
	}
}

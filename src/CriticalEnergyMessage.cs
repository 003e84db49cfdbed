/*
 * Shows a one-time critical-energy banner driven by a state machine advanced in Update. The banner
 * slides up over 0.25 s after an energy source fizzles while hidden, stays for 19.5 s and slides
 * away over 0.25 s. It then rests in DONE, which has no transition out. Using a battery recharge
 * pack cuts the visible phase short. If it arrives during APPEARING, the slide-in finishes first
 * and the banner then leaves. SetState resets the timer and runs entry actions, including the
 * shown and hidden events. Every move of the container is skipped when Start found no menu screen.
 */
using UnityEngine;

public class CriticalEnergyMessage: MonoBehaviour
{
	private enum State 
	{
		INITIAL,
		HIDDEN,
		APPEARING,
		VISIBLE,
		DISAPPEARING,
		DONE	
	};
	
	private const float APPEAR_DURATION = 0.25f;
	private const float VISIBLE_DURATION = 19.5f;
	private const float DISAPPEAR_DURATION = 0.25f;

	private const float ANIMATION_X = 0.48f;
	private const float ANIMATION_Y_START = 0.28f;
	private const float ANIMATION_Y_END = 0.60f;
	
	private State m_state;
	private float m_timer;
	private GameObject m_containter;
	private bool m_batteryRechargePackUsed;
	private Camera m_GUICamera;
	
	public void Awake()
	{
	}
	
	public void Start()
	{
		// Without a MenuManager the container stays null, and every SetAnimationHeight call below
		// is skipped.
		MenuManager mm = FindObjectOfType(typeof(MenuManager)) as MenuManager;
		if (mm == null)
		{
			return;
		}
		
		MenuScreen screen = mm.GetScreen("GameScreen");
		m_containter = Utils.FindGameObject(screen.transform, "CriticalEnergyMessage", true);
		m_GUICamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("UI"));
	}
	
	public void OnDestroy()
	{
		// Parks the banner at its low position when this component is destroyed.
		if (m_containter)
		{
			SetAnimationHeight(0.0f);
		}
	}

	public void OnEnable()
	{
		EventManager.OnBatteryRechargePackUsed += new EventManager.BatteryRechargePackUsedEventHandler(OnBatteryRechargePackUsed);
		EventManager.OnEnergySourceFizzle += new EventManager.EnergySourceFizzleEventHandler(OnEnergySourceFizzle);
	}
	
	public void OnDisable()
	{
		EventManager.OnBatteryRechargePackUsed -= new EventManager.BatteryRechargePackUsedEventHandler(OnBatteryRechargePackUsed);
		EventManager.OnEnergySourceFizzle -= new EventManager.EnergySourceFizzleEventHandler(OnEnergySourceFizzle);
	}
	
	public void Update()
	{
		switch (m_state)
		{
		// The first Update moves to HIDDEN, which is the only state that reacts to a fizzle.
		case State.INITIAL:
			SetState(State.HIDDEN);
			break;
		
		case State.HIDDEN:
			break;
		
		case State.APPEARING:
			m_timer += Time.deltaTime;
			
			if (m_containter)
			{
				SetAnimationHeight(Easing.Apply(0.0f, 1.0f, m_timer, APPEAR_DURATION, EasingType.OUT_QUADRATIC));
			}
			
			if (m_timer >= APPEAR_DURATION)
			{
				// A pack used mid-appear is deferred: the slide-in completes at full height, then
				// the banner leaves.
				if (m_batteryRechargePackUsed) 
				{
					if (m_containter)
					{
						SetAnimationHeight(1.0f);
					}
					SetState(State.DISAPPEARING);
				}
				else
				{	
					SetState(State.VISIBLE);
				}
			}
			break;
			
		case State.VISIBLE:
			m_timer += Time.deltaTime;
			
			if (m_timer >= VISIBLE_DURATION)
			{
				SetState(State.DISAPPEARING);
			}
			break;
			
		case State.DISAPPEARING:
			m_timer += Time.deltaTime;
			
			if (m_containter)
			{
				SetAnimationHeight(Easing.Apply(1.0f, 0.0f, m_timer, DISAPPEAR_DURATION, EasingType.IN_QUADRATIC));
			}
			
			if (m_timer >= DISAPPEAR_DURATION)
			{	
				SetState(State.DONE);
			}
			break;
			
		case State.DONE:
			break;
		}	
	}
	
	private void OnBatteryRechargePackUsed()		
	{
		m_batteryRechargePackUsed = true;
		// In HIDDEN the flag is set but later cleared when APPEARING is entered. In APPEARING it
		// is read at the end of the slide-in.
		if (m_state == State.VISIBLE)
		{
			SetState(State.DISAPPEARING);
		}
	}
	
	private void OnEnergySourceFizzle(EnergySource source)
	{
		if (m_state == State.HIDDEN)
		{
			SetState(State.APPEARING);
		}
	}
	
	/// <summary>
	/// Maps 0..1 to 28%..60% of screen height at 48% of the width. It converts that point through
	/// the GUI camera to world space and divides by the camera parent's scale. For example, on an
	/// 800 px tall screen, 0.5 gives a lerp of 0.44, so y = 352 px.
	/// </summary>
	private void SetAnimationHeight(float y)
	{
		if (m_GUICamera == null)
		{
			return;
		}
		
		y = Screen.height * Mathf.Lerp(ANIMATION_Y_START, ANIMATION_Y_END, y);
		
		Vector3 position = m_GUICamera.ScreenToWorldPoint(new Vector3(ANIMATION_X * Screen.width,
															  		  y,
															  		  m_containter.transform.localPosition.z)); 
		position.x /= m_GUICamera.transform.parent.localScale.x;
		position.y /= m_GUICamera.transform.parent.localScale.y;
		m_containter.transform.localPosition = position;
	}
	
	private void SetState(State state)
	{
		m_state = state;
		// Every transition restarts the timer, so each timed state counts from zero.
		m_timer = 0;
		
		switch (m_state)
		{
		case State.INITIAL:
			m_batteryRechargePackUsed = false;
			break;
		
		case State.HIDDEN:
			break;
		
		case State.APPEARING:
			m_batteryRechargePackUsed = false;
			if (m_containter)
			{
				SetAnimationHeight(0.0f);
			}
			EventManager.RaiseOnCriticalEnergyMessageShown();
			break;
			
		case State.VISIBLE:
			if (m_containter)
			{
				SetAnimationHeight(1.0f);
			}
			break;
		
		case State.DISAPPEARING:
			EventManager.RaiseOnCriticalEnergyMessageHidden();
			break;
			
		case State.DONE:
			m_batteryRechargePackUsed = false;
			if (m_containter)
			{
				SetAnimationHeight(0.0f);
			}
			break;
		}
	}
}

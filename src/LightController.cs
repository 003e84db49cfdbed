/*
 * Drives the scene's overhead light and ambient color from level events and bulb power. Start
 * finds every normal and heavy bulb, keeps a power-on timer for each, and weights them 1 and 2
 * light units so that all bulbs together add up to 1. Each frame UpdateIntensity sums the eased
 * share of every powered bulb, and the current state maps that sum onto an intensity range and
 * color. A level start fades in from black, the first active broken bulb switches to a red flicker
 * until the last one goes out, and a win widens the range and tints toward the win color.
 */
using UnityEngine;

public class LightController : MonoBehaviour
{
	private const float LIGHT_UNITS_PER_LIGHT_BULB = 1f;
	private const float LIGHT_UNITS_PER_HEAVY_LIGHT_BULB = 2f;
	private const float LIGHT_BULB_TURN_ON_DURATION = 0.25f;
	private const float BROKEN_LIGHT_BULB_FLICKER_SPEED = 10f;
	private const EasingType INTENSITY_EASING_TYPE = EasingType.OUT_QUADRATIC;

	const float FADE_IN_DURATION = 2;

	private enum State
	{
		FADE_IN,
		NORMAL,
		BROKEN_LIGHT_BULB,
		WIN
	}

	public float m_intensityMin = 0.7f;
	public float m_intensityMax = 1.5f;
	public float m_intensityWin = 2.0f;

	public Color m_colorNormal = Color.white;
	public Color m_colorBrokenLightBulb = Color.red;
	public Color m_colorWin = Color.magenta;
	public Color m_colorAmbient = Color.gray;

	private State m_state;
	private float m_timer;

	private Color m_colorTarget;
	private float m_intensity;
	private float m_intensityPerUnit;
	private int m_brokenLightBulbsActive;

	private System.Collections.Generic.Dictionary<GameElement,float> m_lightBulbs;

	public void Awake()
	{
	}

	public void Start()
	{
		// Points the light straight down from 10 units above the parent.
		transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
		transform.localPosition = new Vector3(0f, 10f, 0f);

		float normalizeFactor = 0;
		m_lightBulbs = new System.Collections.Generic.Dictionary<GameElement, float>();
		foreach(GameElement element in(GameElement[]) FindObjectsOfType(typeof(GameElement))) {
			switch(element.type) {
				case GameElementType.LIGHT_BULB:
					m_lightBulbs.Add(element, 0f);
					normalizeFactor += LIGHT_UNITS_PER_LIGHT_BULB;
					break;
				case GameElementType.HEAVY_LIGHT_BULB:
					m_lightBulbs.Add(element, 0f);
					normalizeFactor += LIGHT_UNITS_PER_HEAVY_LIGHT_BULB;
					break;
			}
		}
		// With two normal bulbs and one heavy bulb the total is 4 units, so a normal bulb is worth
		// 0.25 and a heavy bulb 0.5.
		m_intensityPerUnit = 1f / normalizeFactor;
		
		// Reset ends in NORMAL; the fade-in only begins when the level raises its started event.
		Reset();
	}

	public void OnEnable()
	{
		EventManager.OnLevelStarted += OnLevelStarted;
		EventManager.OnLevelWon += OnLevelWon;
		EventManager.OnLevelEnded += OnLevelEnded;
		
		EventManager.OnGameElementActivated += OnGameElementActivated;
		EventManager.OnGameElementDeactivated += OnGameElementDeactivated;
	}

	public void OnDisable()
	{
		EventManager.OnLevelStarted -= OnLevelStarted;
		EventManager.OnLevelWon -= OnLevelWon;
		EventManager.OnLevelEnded -= OnLevelEnded;

		EventManager.OnGameElementActivated -= OnGameElementActivated;
		EventManager.OnGameElementDeactivated -= OnGameElementDeactivated;
	}

	public void Update()
	{
		switch (m_state) {
			case State.FADE_IN:
				// Both the light and the ambient color ease up from black over the two-second
				// fade.
				light.intensity = Easing.Apply(0, m_intensityMin, m_timer, FADE_IN_DURATION, EasingType.OUT_QUADRATIC);
				RenderSettings.ambientLight = Color.Lerp(Color.black, m_colorAmbient, Easing.Apply(0, 1, m_timer, FADE_IN_DURATION, EasingType.OUT_QUADRATIC));
				m_timer += Time.deltaTime;
				
				if (m_timer >= FADE_IN_DURATION) {
					RenderSettings.ambientLight = m_colorAmbient;
					SetState(State.NORMAL);
				}
				break;
			case State.NORMAL:
				UpdateIntensity();
				// The summed bulb share, from 0 to 1, is mapped between the minimum and maximum
				// intensity, so all bulbs lit gives the maximum.
				light.intensity = Easing.Apply(m_intensityMin, m_intensityMax, m_intensity, 1f, EasingType.LINEAR);
				// Moving a deltaTime fraction of the remaining distance each frame approaches the
				// target color gradually instead of snapping to it.
				light.color = Color.Lerp(light.color, m_colorTarget, 1f * Time.deltaTime);
				break;
			case State.BROKEN_LIGHT_BULB:
				UpdateIntensity();
				light.color = m_colorBrokenLightBulb;
				// Perlin noise sampled along time at speed 10 gives a smooth, irregular flicker
				// within the normal intensity range.
				light.intensity = Easing.Apply(m_intensityMin, m_intensityMax, Mathf.PerlinNoise(0, Time.time * BROKEN_LIGHT_BULB_FLICKER_SPEED), 1f, EasingType.LINEAR);
				break;
			case State.WIN:
				UpdateIntensity();
				// The win range tops out at m_intensityWin instead of m_intensityMax.
				light.intensity = Easing.Apply(m_intensityMin, m_intensityWin, m_intensity, 1f, EasingType.LINEAR);
				light.color = Color.Lerp(light.color, m_colorTarget, 1f * Time.deltaTime);
				break;
		}
	}

	private void Reset()
	{
		light.intensity = m_intensityMin;
		light.color = m_colorNormal;
		
		m_intensity = 0f;
		m_colorTarget = m_colorNormal;
		m_brokenLightBulbsActive = 0;
		
		SetState(State.NORMAL);
	}

	private void OnLevelStarted(Level level)
	{
		SetState(State.FADE_IN);
	}
	
	private void OnLevelWon(Level level)
	{
		SetState(State.WIN);
	}
	
	private void OnLevelEnded(Level level)
	{
		light.intensity = 0;
		RenderSettings.ambientLight = Color.black;
		// Stops Update, so the light stays dark after the level ends.
		enabled = false;
	}

	private void OnGameElementActivated(GameElement element)
	{
		switch (element.type) {
			case GameElementType.LIGHT_BULB:
				// Restarting the bulb's timer makes its share ease in again from zero each time it
				// is activated.
				m_lightBulbs[element] = 0f;
				break;
			case GameElementType.HEAVY_LIGHT_BULB:
				m_lightBulbs[element] = 0f;
				break;
			case GameElementType.BROKEN_LIGHT_BULB:
				m_brokenLightBulbsActive++;
				// Only the first active broken bulb changes state; further ones only raise the
				// count.
				if (m_brokenLightBulbsActive == 1) {
					SetState(State.BROKEN_LIGHT_BULB);
				}
				break;
		}
	}

	private void UpdateIntensity()
	{
		m_intensity = 0f;
		// The keys are copied first because writing a value while enumerating the dictionary's own
		// keys would invalidate the enumerator.
		System.Collections.Generic.List<GameElement> lightBulbs = new System.Collections.Generic.List<GameElement>(m_lightBulbs.Keys);
		foreach(GameElement element in lightBulbs) {
			if (element.powered) {
				// A powered bulb's timer keeps growing, and its share eases from 0 to its full
				// weight over the first 0.25 seconds of power.
				m_lightBulbs[element] += Time.deltaTime;
				m_intensity += Easing.Apply(0f, m_intensityPerUnit * (element.type == GameElementType.LIGHT_BULB ? LIGHT_UNITS_PER_LIGHT_BULB : LIGHT_UNITS_PER_HEAVY_LIGHT_BULB), m_lightBulbs[element], LIGHT_BULB_TURN_ON_DURATION, INTENSITY_EASING_TYPE);
			}
		}
	}
	
	private void OnGameElementDeactivated(GameElement element)
	{
		GameElementType type = element.type;
		switch (type)
		{
		case GameElementType.BROKEN_LIGHT_BULB:
			m_brokenLightBulbsActive--;
			// The state goes back to NORMAL only once no broken bulb is active.
			if (m_brokenLightBulbsActive <= 0) {
				SetState(State.NORMAL);
			}
			break;
		}
	}

	private void SetState(State state) {
		m_state = state;
		m_timer = 0f;
		
		switch (m_state) {
			case State.FADE_IN:
				light.intensity = 0f;
				RenderSettings.ambientLight = Color.black;
				break;
			case State.NORMAL:
				m_colorTarget = m_colorNormal;
				break;
			case State.BROKEN_LIGHT_BULB:
				// Ends a fade-in cut short by a broken bulb at its ambient target.
				RenderSettings.ambientLight = m_colorAmbient;
				m_colorTarget = m_colorBrokenLightBulb;
				break;
			case State.WIN:
				m_intensity = 1f;
				m_colorTarget = m_colorWin;
				break;
		}
	}
}

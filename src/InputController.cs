/*
 * Routes finger events into the level. A press casts a ray against the game element layer. If an
 * element accepts the grab, the press grabs it; otherwise the energy source moves to the finger
 * and either activates or fizzles. Drags move whichever one the press took, and lifting the finger
 * releases it. m_grabbedElement and m_cursorActive carry that choice from press to lift. Handlers
 * are added in OnEnable and removed in OnDisable.
 */
using UnityEngine;

/// <summary>
/// Joins the player's finger to the level. A finger put down on a game element grabs it and drags
/// it until lifted; anywhere else it drives the energy source, the player's cursor.
/// </summary>
public class InputController : MonoBehaviour
{
	private int m_gameElementsLogicalLayer;
	private EnergySource m_energySource;
	private BatteryManager m_batteryManager;
	private GameElement m_grabbedElement;
	private bool m_cursorActive;

	public void Awake()
	{
		// The layer index is resolved once by name and shifted into a ray mask on every press.
		m_gameElementsLogicalLayer = LayerMask.NameToLayer("GameElementsLogical");
	}

	public void Start()
	{
		m_energySource = FindObjectOfType(typeof(EnergySource)) as EnergySource;
		m_batteryManager = FindObjectOfType(typeof(BatteryManager)) as BatteryManager;
	}

	public void OnEnable()
	{
		FingerGestures.OnFingerDown += FingerGestures_OnFingerDown;
		FingerGestures.OnFingerDragMove += FingerGestures_OnFingerDragMove;
		FingerGestures.OnFingerUp += FingerGestures_OnFingerUp;

		EventManager.OnBatteriesDepleted += OnBatteriesDepleted;
		EventManager.OnLevelWon += OnLevelWon;
	}

	public void OnDisable()
	{
		FingerGestures.OnFingerDown -= FingerGestures_OnFingerDown;
		FingerGestures.OnFingerDragMove -= FingerGestures_OnFingerDragMove;
		FingerGestures.OnFingerUp -= FingerGestures_OnFingerUp;

		EventManager.OnBatteriesDepleted -= OnBatteriesDepleted;
		EventManager.OnLevelWon -= OnLevelWon;
	}

	void FingerGestures_OnFingerDown(int fingerIndex, Vector2 fingerPos)
	{
		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay(fingerPos);

		if (Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, 1 << m_gameElementsLogicalLayer))
		{
			GameElement element = hit.collider.gameObject.GetComponent<GameElement>();

			// A refused grab falls through to the cursor branch.
			if (element != null && element.Grab())
			{
				m_grabbedElement = element;
				return;
			}
		}

		m_energySource.MoveToScreenPositon(fingerPos);

		// An empty battery fizzles unless an unlimited battery is on.
		if (m_batteryManager.charge <= 0.0f && m_batteryManager.UnlimitedBatteryCurrentState == BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_OFF)
		{
			m_energySource.Fizzle();
		}
		else
		{
			m_energySource.Activate();
			// Only an activated press sets the flag, so drags and lifts after a fizzle do nothing.
			m_cursorActive = true;
		}
	}

	void FingerGestures_OnFingerDragMove(int fingerIndex, Vector2 fingerPos, Vector2 delta)
	{
		if (m_grabbedElement != null)
		{
			m_grabbedElement.MoveToScreenPositon(fingerPos);
		}
		else if (m_cursorActive)
		{
			m_energySource.MoveToScreenPositon(fingerPos);
		}
	}

	void FingerGestures_OnFingerUp(int fingerIndex, Vector2 fingerPos)
	{
		if (m_grabbedElement != null)
		{
			m_grabbedElement.Release();
			m_grabbedElement = null;
		}
		else if (m_cursorActive)
		{
			m_energySource.Deactivate();
			m_cursorActive = false;
		}
	}

	private void OnBatteriesDepleted()
	{
		if (m_cursorActive)
		{
			m_energySource.Fizzle();
			// Clearing the flag here makes the coming lift skip Deactivate.
			m_cursorActive = false;
		}
	}

	private void OnLevelWon(Level level)
	{
		m_energySource.OnWin();
	}
}

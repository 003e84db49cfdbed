/*
 * Collects one level's play statistics and turns them into a coin reward. The constructor
 * subscribes to static EventManager events, which keep the object alive until Release
 * unsubscribes. Level start clears the counters, a win sets completed, each battery discharge adds
 * its charge, and each element release counts as a move. Level calls OnLevelEnded directly when it
 * reaches OVER, and that call tallies unpowered elements and light detectors and computes the
 * coins.
 */
using UnityEngine;

public class LevelStats
{
	public const int COINS_PER_COMPLETION = 50;
	public const int COINS_PER_LIGHT_DETECTOR = 10;
	public const int COINS_PER_PERFECTION = 20;
	
	public int coins;
	public int moves;
	public bool completed;
	public bool perfected;
	public float duration;
	public int lightDetectorsActivated;
	public int lightDetectorsTotal;
	public float batteryChargeUsed;
	public int unusedGameElements;

	public LevelStats()
	{
		Reset();

		EventManager.OnLevelStarted += OnLevelStarted;
		EventManager.OnLevelWon += OnLevelWon;
		EventManager.OnBatteriesDischarged += OnBatteriesDischarged;
		EventManager.OnGameElementReleased += OnGameElementReleased;
	}

	/// <summary>
	/// Called by its level when the level is destroyed; until then the static events keep the
	/// stats alive and listening.
	/// </summary>
	public void Release()
	{
		EventManager.OnLevelStarted -= OnLevelStarted;
		EventManager.OnLevelWon -= OnLevelWon;
		EventManager.OnBatteriesDischarged -= OnBatteriesDischarged;
		EventManager.OnGameElementReleased -= OnGameElementReleased;
	}

	public void Reset()
	{
		moves = 0;
		completed = false;
		perfected = false;
		duration = 0f;
		lightDetectorsActivated = 0;
		lightDetectorsTotal = 0;
		batteryChargeUsed = 0f;
		unusedGameElements = 0;
	}
	
	private void OnLevelStarted(Level level)
	{
		Reset();
	}

	public void OnLevelEnded(Level level)
	{
		// The counters only add up here, so they rely on Reset at level start to begin from zero.
		foreach (GameElement element in level.gameElements) {
			switch (element.type) {
				case GameElementType.CONDUCTOR:
				case GameElementType.HEAVY_CONDUCTOR:
				case GameElementType.TRANSMITTER:
				case GameElementType.CAPACITOR:
				case GameElementType.FOCUS_BEAM:
				case GameElementType.ROTATABLE_FOCUS_BEAM:
				case GameElementType.RAIL:
					// An element of these types that ends the level without power counts as
					// unused.
					unusedGameElements += element.powered ? 0 : 1;
					break;
				case GameElementType.LIGHT_DETECTOR:
					lightDetectorsTotal++;
					lightDetectorsActivated += element.powered ? 1 : 0;
					break;
			}
		}

		// Give someone bad at doing light detectors some coins too
		if (lightDetectorsTotal == 0) {
			// Three of three lets a level with no detectors earn the full detector and perfection
			// bonus.
			lightDetectorsTotal = 3;
			lightDetectorsActivated = 3;
		}

		perfected = lightDetectorsActivated == lightDetectorsTotal;
		
		// Compute coins
		coins = COINS_PER_COMPLETION
			+ COINS_PER_LIGHT_DETECTOR * lightDetectorsActivated
				+ COINS_PER_PERFECTION * (perfected ? 1 : 0);
	}
	
	private void OnLevelWon(Level level)
	{
		completed = true;
	}

	private void OnBatteriesDischarged(float charge)
	{
		batteryChargeUsed += charge;
	}

	private void OnGameElementReleased(GameElement element)
	{
		// Every release counts as a move, whether or not the element is placed anywhere new.
		moves++;
	}
}

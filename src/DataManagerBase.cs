using UnityEngine;

/// <summary>
/// The game's tuned figures (prices, amounts, battery rates, the coins tab layout), read from the
/// device's saved settings. A key with no stored value gives the caller's default.
/// </summary>
public class DataManagerBase : MonoBehaviour
{
	public void Start()
	{
		// Ready once the scene has started; battery managers rebuild their tables on this.
		EventManager.RaiseOnDataManagerInitialized();
	}

	public float GetFloat(string key, float defaultValue)
	{
		return PlayerPrefs.GetFloat(key, defaultValue);
	}

	public int GetInt(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public bool GetBool(string key, bool defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
	}
}

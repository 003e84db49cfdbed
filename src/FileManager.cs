using UnityEngine;

/// <summary>
/// Would fetch the game's data files from the game's server. No server is set, so it reports ready
/// as offline once the scene has started.
/// </summary>
public class FileManager : MonoBehaviour
{
	private bool m_ready;

	public void Start()
	{
		float startTime = Time.realtimeSinceStartup;

		m_ready = true;
		EventManager.RaiseOnFileManagerReady(false, 0.0f, Time.realtimeSinceStartup - startTime, "No server is set for the game's data files");
	}

	public bool IsReady()
	{
		return m_ready;
	}
}

/*
 * Sets up app-wide state from a root object that persists across scene loads. Awake sets the time
 * scale and frame rate, loads the English string tables and copies volumes from the profile. Start
 * installs a global touch filter only when a MenuManager exists. The profile is saved on pause and
 * on quit. LoadLevel brackets a scene load with loading events. With DEBUG on, OnLevelEnded
 * appends per-level stats to a text report that SendDebugReport emails. Outside the menu it also
 * reloads or advances the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;

using UnityEngine;


public class Game : MonoBehaviour
{
	/// <summary>
	/// While false, OnLevelEnded does nothing at all.
	/// </summary>
	public  static  readonly    bool    DEBUG = false;
    public  const string VERSION = "1.3.37";

	private Camera				m_guiCamera;
	private int                 m_guiLayer;
	/// <summary>
	/// Grows across levels for the life of this object and is only read by SendDebugReport.
	/// </summary>
	private string				m_debugString = string.Empty;
	
	public void Awake()
	{
		Time.timeScale = 0;
		Application.targetFrameRate = 30;
		
		// Kept alive across Application.LoadLevel, so the event subscriptions and the debug report
		// persist.
		DontDestroyOnLoad(gameObject);
		
		StringManager.Instance.Load("Strings/English/Tutorial", true);
		StringManager.Instance.Load("Strings/English/Menu", true);
		
		SoundManager.Instance.effectsVolume = Profile.Instance.settings.effectsVolume;
		SoundManager.Instance.musicVolume = Profile.Instance.settings.musicVolume;
	}
	
	public void Start()
	{	
		if (FindObjectOfType(typeof(MenuManager)) != null)
		{
			m_guiLayer = LayerMask.NameToLayer("UI");
			// Needs the UI camera before FingerGesturesGlobalFilter can run. The filter is only
			// installed inside this branch.
			m_guiCamera = UICamera.FindCameraForLayer(m_guiLayer).camera;
		
			FingerGestures.GlobalTouchFilter = FingerGesturesGlobalFilter;
	  	}
	}
	
	public void OnEnable()
	{
		EventManager.OnLevelEnded += new EventManager.LevelEndedEventHandler(OnLevelEnded);
	}
	
	public void OnDisable()
	{
		EventManager.OnLevelEnded -= new EventManager.LevelEndedEventHandler(OnLevelEnded);
	}
	
	private void OnApplicationPause(bool pause)
	{
		// Saves on both pause and resume, because the pause flag is not checked.
		Profile.Instance.Save();
	}
	
	private void OnApplicationQuit()
	{
		Profile.Instance.Save();
	}
	
	public void Update()
	{   
	}
	
	public void LoadLevel(int index)
	{
		StartCoroutine(LoadLevelInternal(index));
	}
	
	/// <summary>
	/// Raises the started event before loading, then waits 0.1 s before raising the ended event.
	/// </summary>
	private IEnumerator LoadLevelInternal(int index)
	{
		EventManager.RaiseOnLevelLoadingStarted(index);
		Application.LoadLevel(index);
		
		yield return new WaitForSeconds(0.1f);

		EventManager.RaiseOnLevelLoadingEnded();
	}
	
	private void OnLevelEnded(Level level)
	{
		//
		// DEBUG
		//
		
		if (DEBUG)
		{
			Debug.Log("Level over " + Application.loadedLevel);
			
			// bm is used for the charge line below without a null check.
			BatteryManager bm = FindObjectOfType(typeof(BatteryManager)) as BatteryManager;
			
			m_debugString +=  string.Format("{0} (ID {1}): \n", 
											Application.loadedLevelName,
											level.id);
			m_debugString +=  string.Format("    Duration: {0:0.00} seconds\n", 
											level.stats.duration); 
			m_debugString +=  string.Format("    Perfected: {0}\n", 
											level.stats.perfected); 
			m_debugString +=  string.Format("    Battery charge used: {0:0.00}\n", 
											level.stats.batteryChargeUsed); 
			m_debugString +=  string.Format("    Battery charge left: {0:0.00}\n", 
											bm.charge); 
			m_debugString +=  string.Format("    Unused elements: {0}\n", 
											level.stats.unusedGameElements);
			m_debugString +=  string.Format("    Light detectors: {0}/{1}\n", 
											level.stats.lightDetectorsActivated, 
											level.stats.lightDetectorsTotal);
			m_debugString +=  string.Format("    Coins: {0}\n", 
											level.stats.coins);
			m_debugString +=  string.Format("\n------------------------------------------------------------\n\n");
			
			//
			// Load the next level if we're playing the game from the editor AND we weren't kicked back to the menu.
			//
			
			if (FindObjectOfType(typeof(MenuManager)) == null)
			{
				// A completed level advances to the next build index, and a failed one reloads the
				// current scene.
				if (level.stats.completed)
				{
					Application.LoadLevel(Application.loadedLevel + 1);
				}
				else
				{
					Application.LoadLevel(Application.loadedLevel);
				}
			}		
		}
	}
	
	private void SaveScreenshot()
	{
		// Writes into a Screenshots folder under the data path, creating it when absent. The name
		// includes VERSION and a yyyyMMddHHmmss timestamp.
		string path = Application.dataPath + "/Screenshots";
		if (!Directory.Exists(path)) 
		{
			Directory.CreateDirectory(path);
		}
		
		string file = string.Format("{0}/Jolt_{1}_{2}.png", path, VERSION, DateTime.Now.ToString("yyyyMMddHHmmss"));
		Application.CaptureScreenshot(file);
		Debug.Log(string.Format("Saved screenshot to '{0}'...", file));
	}
	
	/// <summary>
	/// Returns false to reject a touch that lands on any enabled, active collider in the UI layer
	/// within 100 units. Other touches return true.
	/// </summary>
	public bool FingerGesturesGlobalFilter(int fingerIndex, Vector2 position)
	{
		Ray ray = m_guiCamera.ScreenPointToRay(position);
		RaycastHit[] hits = Physics.RaycastAll(ray, 100, 1 << m_guiLayer);
        foreach (RaycastHit hit in hits)
        {
			if (hit.collider.enabled && hit.collider.gameObject.activeSelf)
			{
				return false;
			}
		}
		
		return true;
	}  
	
	public void SendDebugReport()
	{
		// Mails the accumulated m_debugString, with VERSION in the subject line.
		Utils.SendEmail("dev.one@studio.example,dev.two@studio.example", 
						string.Format("Jolt {0} session report", VERSION), 
						m_debugString);
	}
}

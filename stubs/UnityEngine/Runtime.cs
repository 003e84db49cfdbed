// Stand-in for the Unity engine (UnityEngine): time, input, screen, application, resources,
// saved preferences and logging, all driven by the host's frame loop so that runs repeat.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale = 1f;
		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }

		internal static void Advance(float seconds)
		{
			frameCount++;
			realtimeSinceStartup += seconds;
			deltaTime = seconds * timeScale;
			time += deltaTime;
		}

		internal static void Reset() { timeScale = 1f; deltaTime = time = realtimeSinceStartup = 0f; frameCount = 0; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { None = 0, Escape = 27 }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
		public int tapCount;
	}

	public static class Input
	{
		static Touch[] s_touches = new Touch[0];
		static KeyCode[] s_keys = new KeyCode[0];

		internal static void Feed(Touch[] touches, KeyCode[] keys)
		{
			s_touches = touches ?? new Touch[0];
			s_keys = keys ?? new KeyCode[0];
		}

		public static int touchCount { get { return s_touches.Length; } }
		public static Touch[] touches { get { return s_touches; } }
		public static Touch GetTouch(int index) { return s_touches[index]; }
		public static bool GetKeyDown(KeyCode key) { return Array.IndexOf(s_keys, key) >= 0; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed fields that nothing updates in this stub; in Unity, Screen.width and Screen.height
		/// are read-only properties that give the current window size.
		/// </summary>
		public static int width = 1024;
		public static int height = 768;
	}

	public enum RuntimePlatform { WindowsPlayer, LinuxPlayer, Android, IPhonePlayer }

	public class AsyncOperation
	{
		public bool isDone { get; internal set; }
	}

	public static class Application
	{
		internal static bool s_quitRequested;
		internal static string s_openedURL;

		public static int targetFrameRate;
		/// <summary>
		/// Always LinuxPlayer in this stub, whereas Unity reports the platform the player actually
		/// runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		/// <summary>Where saved files go; the host may point it elsewhere.</summary>
		public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-standin");

		public static int loadedLevel { get { return Host.s_loadedLevel; } }
		public static string loadedLevelName { get { return Host.s_loadedLevelName; } }
		public static int levelCount { get { return Host.levelCount; } }

		public static void LoadLevel(int index) { Host.RequestLoad(null, index, false, null); }
		public static void LoadLevel(string name) { Host.RequestLoad(name, -1, false, null); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			Host.RequestLoad(name, -1, true, op);
			return op;
		}

		/// <summary>The last address the game asked the system to open.</summary>
		public static string openedURL { get { return s_openedURL; } }
		/// <summary>
		/// Only records the address; Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url) { s_openedURL = url; }
		public static void Quit() { s_quitRequested = true; }
		/// <summary>
		/// Empty body, so no file is written, whereas Unity saves a screenshot image.
		/// </summary>
		public static void CaptureScreenshot(string filename) { }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		/// <summary>Reads Resources/path.xml (or .txt, .bytes) beside the assembly as a TextAsset.</summary>
		public static Object Load(string path, Type type = null)
		{
			foreach (string ext in new[] { ".xml", ".txt", ".bytes" })
			{
				string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
				if (File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
			}
			return null;
		}
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live in memory only and vanish when the process ends; Unity keeps PlayerPrefs on
		/// disk.
		/// </summary>
		static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

		public static bool HasKey(string key) { return s_values.ContainsKey(key); }
		public static void SetInt(string key, int value) { s_values[key] = value; }
		public static void SetFloat(string key, float value) { s_values[key] = value; }
		public static void SetString(string key, string value) { s_values[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { return s_values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return s_values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return s_values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void DeleteAll() { s_values.Clear(); }
	}

	public static class Debug
	{
		/// <summary>Where log lines go; standard error unless the host sets another writer.</summary>
		public static TextWriter output = Console.Error;

		public static void Log(object message) { output.WriteLine(message); }
		public static void LogWarning(object message) { output.WriteLine("Warning: " + message); }
		public static void LogError(object message) { output.WriteLine("Error: " + message); }
	}

	public static class WWW
	{
		public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
	}
}

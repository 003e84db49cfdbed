// Plays the device's part: runs the frames and feeds the player's touches and clicks.
using System;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Example
{
	public class Player
	{
		public const float FRAME = 1f / 30f;

		public void Frame(Touch[] touches = null, KeyCode[] keys = null) { Host.Step(FRAME, touches, keys); }

		public void Wait(float seconds)
		{
			for (float t = 0; t < seconds; t += FRAME) Frame();
		}

		/// <summary>Runs frames until the condition holds; a short sleep lets wall-clock waits pass too.</summary>
		public void Until(Func<bool> condition, float seconds = 30f)
		{
			for (float t = 0; !condition(); t += FRAME)
			{
				if (t > seconds) throw new TimeoutException("Still waiting after " + seconds + " s of play");
				Frame();
				Thread.Sleep(2);
			}
		}

		public MenuManager menu { get { return UnityEngine.Object.FindObjectOfType(typeof(MenuManager)) as MenuManager; } }
		public MenuScreen screen { get { return menu.GetCurrentScreen(); } }

		/// <summary>The object of that name, or "Parent/Name", on the current screen, a button first.</summary>
		public GameObject Find(string path)
		{
			string[] names = path.Split('/');
			return screen.GetComponentsInChildren<Transform>(true)
				.Where(t => t.name == names.Last() && (names.Length == 1 || t.parent.name == names[0])).Select(t => t.gameObject)
				.OrderBy(go => go.GetComponent<UIButtonMessage>() == null).FirstOrDefault();
		}

		/// <summary>Clicks a button of the current screen as NGUI delivers it, then runs a frame.</summary>
		public void Click(string name)
		{
			GameObject button = Find(name);
			if (!UICamera.Notify(button, "OnClick", null)) throw new InvalidOperationException(name + " can't be clicked on " + screen.name);
			Frame();
		}

		/// <summary>The text of a label of the current screen, named alone or as "Parent/Label".</summary>
		public string Label(string path)
		{
			return Find(path).GetComponent<UILabel>().text;
		}

		public void Key(KeyCode key) { Frame(null, new[] { key }); }

		public static Vector2 ScreenPoint(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

		public void Touch(TouchPhase phase, Vector2 position, Vector2 delta = default(Vector2), int tapCount = 1)
		{
			Frame(new[] { new Touch { fingerId = 0, position = position, deltaPosition = delta, phase = phase, tapCount = tapCount } });
		}

		public void Press(Vector3 world) { Touch(TouchPhase.Began, ScreenPoint(world)); }
		public void Hold(Vector3 world) { Touch(TouchPhase.Stationary, ScreenPoint(world)); }
		public void Lift(Vector3 world) { Touch(TouchPhase.Ended, ScreenPoint(world)); }

		/// <summary>A finger put down at one point, moved to another over some frames, and lifted.</summary>
		public void Drag(Vector3 from, Vector3 to, int steps = 15)
		{
			Vector2 a = ScreenPoint(from), b = ScreenPoint(to), last = a;
			Touch(TouchPhase.Began, a);
			for (int i = 1; i <= steps; i++)
			{
				Vector2 p = a + (b - a) * (i / (float)steps);
				Touch(TouchPhase.Moved, p, p - last);
				last = p;
			}
			for (int i = 0; i < 15; i++) Touch(TouchPhase.Stationary, b);
			Touch(TouchPhase.Ended, b);
		}

		public static T Get<T>(string name) where T : Component
		{
			return (UnityEngine.Object.FindObjectsOfType(typeof(T)) as T[]).First(c => c.name == name);
		}
	}
}

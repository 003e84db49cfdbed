// Stand-in for FingerGestures, the gesture plug-in: recognises one- and two-finger gestures from the
// frame's touches, after asking the global touch filter when a touch starts.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FingerGestures : MonoBehaviour
{
	public delegate bool GlobalTouchFilterDelegate(int fingerIndex, Vector2 position);
	public delegate void FingerDownEventHandler(int fingerIndex, Vector2 fingerPos);
	public delegate void FingerDragMoveEventHandler(int fingerIndex, Vector2 fingerPos, Vector2 delta);
	public delegate void FingerUpEventHandler(int fingerIndex, Vector2 fingerPos);
	public delegate void TwoFingerDragMoveEventHandler(Vector2 fingerPos, Vector2 delta);

	public static GlobalTouchFilterDelegate GlobalTouchFilter;
	public static event FingerDownEventHandler OnFingerDown;
	public static event FingerDragMoveEventHandler OnFingerDragMove;
	public static event FingerUpEventHandler OnFingerUp;
	public static event TwoFingerDragMoveEventHandler OnTwoFingerDragMove;

	static readonly HashSet<int> s_refused = new HashSet<int>();

	public void Update()
	{
		List<Touch> touches = new List<Touch>();
		foreach (Touch touch in Input.touches)
		{
			if (touch.phase == TouchPhase.Began)
			{
				s_refused.Remove(touch.fingerId);
				if (GlobalTouchFilter != null && !GlobalTouchFilter(touch.fingerId, touch.position)) s_refused.Add(touch.fingerId);
			}
			if (!s_refused.Contains(touch.fingerId)) touches.Add(touch);
		}

		List<Touch> moving = touches.Where(t => t.phase == TouchPhase.Moved).ToList();
		if (touches.Count == 2 && moving.Count > 0)
		{
			Vector2 pos = (touches[0].position + touches[1].position) * 0.5f;
			Vector2 delta = (touches[0].deltaPosition + touches[1].deltaPosition) * 0.5f;
			if (OnTwoFingerDragMove != null) OnTwoFingerDragMove(pos, delta);
		}

		foreach (Touch touch in touches)
		{
			if (touch.phase == TouchPhase.Began && OnFingerDown != null) OnFingerDown(touch.fingerId, touch.position);
			if (touch.phase == TouchPhase.Moved && touches.Count == 1 && OnFingerDragMove != null) OnFingerDragMove(touch.fingerId, touch.position, touch.deltaPosition);
			if ((touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) && OnFingerUp != null) OnFingerUp(touch.fingerId, touch.position);
		}
	}
}

// Stand-in for NGUI, the UI plug-in: widgets are plain records of what would be drawn, and a click is
// delivered as NGUI does it, OnClick sent to the button's object.
using System.Linq;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public float alpha = 1f;
	public Pivot pivot = Pivot.Center;
}

public class UILabel : UIWidget
{
	public string text = string.Empty;
}

public class UISprite : UIWidget
{
	public string spriteName = string.Empty;
	/// <summary>
	/// Does nothing in this stub; in NGUI it resizes the sprite to its pixel size.
	/// </summary>
	public void MakePixelPerfect() { }
}

public class UIFilledSprite : UISprite
{
	public float fillAmount = 1f;
}

public class UIPanel : MonoBehaviour
{
	public void Refresh() { }
}

public class UIButton : MonoBehaviour { }

public class UIImageButton : MonoBehaviour { }

public class UIAnchor : MonoBehaviour { }

public class UITweener : MonoBehaviour
{
	public void Reset() { }
}

public class UIDraggablePanel : MonoBehaviour
{
	public void ResetPosition() { }
}

public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

	public GameObject target;
	public Trigger trigger = Trigger.OnClick;
	public string functionName;

	void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick && target != null) target.SendMessage(functionName, gameObject);
	}
}

public class UICamera : MonoBehaviour
{
	public static UICamera FindCameraForLayer(int layer)
	{
		return (FindObjectsOfType(typeof(UICamera)) as UICamera[]).FirstOrDefault(c => c.camera && (c.camera.cullingMask & (1 << layer)) != 0);
	}

	/// <summary>Sends an event to an object as NGUI does: only to an active object whose collider, if any, is enabled.</summary>
	public static bool Notify(GameObject go, string funcName, object obj)
	{
		if (!go || !go.activeInHierarchy || (go.collider && !go.collider.enabled)) return false;
		go.SendMessage(funcName, obj);
		return true;
	}
}

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		if (!go) return;
		go.SetActive(state);
		if (state)
		{
			foreach (Transform child in go.transform) SetActive(child.gameObject, true);
		}
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		go.layer = parent.layer;
		return go;
	}

	public static Camera FindCameraForLayer(int layer)
	{
		UICamera ui = UICamera.FindCameraForLayer(layer);
		return ui ? ui.camera : null;
	}

	public static string EncodeColor(Color c)
	{
		return string.Format("{0:X2}{1:X2}{2:X2}", (int)(Mathf.Clamp01(c.r) * 255f), (int)(Mathf.Clamp01(c.g) * 255f), (int)(Mathf.Clamp01(c.b) * 255f));
	}

	/// <summary>
	/// Plays nothing and returns null in this stub; NGUI plays the clip through an AudioSource and
	/// returns that source.
	/// </summary>
	public static AudioSource PlaySound(AudioClip clip) { return null; }
}

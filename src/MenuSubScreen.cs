/*
 * A panel nested in a MenuScreen whose buttons send their clicks to the parent screen's OnClick.
 * It registers with the parent in Awake and starts hidden. After that the parent's Show and Hide
 * drive it. Show places it at z -50.5, slightly nearer than the parent's -50, keeping x and y, and
 * resets its draggable panel's scroll position.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class MenuSubScreen : MonoBehaviour {
    /** Cache */
    public MenuScreen                   m_parentScreen;
    protected UIPanel                   m_panel;

    /**
	 * Called before all Start()
	 */
    public virtual void Awake() {
        m_panel = GetComponent<UIPanel>();
        List<MonoBehaviour> clickableList = new List<MonoBehaviour>();
        clickableList.AddRange(GetComponentsInChildren<UIButton>());
        clickableList.AddRange(GetComponentsInChildren<UIImageButton>());
        foreach (var clickable in clickableList) {
            UIButtonMessage uiml = clickable.gameObject.GetComponent<UIButtonMessage>();
            if (uiml == null) {
                uiml = clickable.gameObject.AddComponent<UIButtonMessage>();
            }
            // m_parentScreen must be assigned before Awake runs; clicks go to the parent's
            // OnClick, not to this object.
            uiml.target = m_parentScreen.gameObject;
            uiml.trigger = UIButtonMessage.Trigger.OnClick;
            uiml.functionName = "OnClick";
        }
        List<MonoBehaviour> anchoredList = new List<MonoBehaviour>();
        anchoredList.AddRange(GetComponentsInChildren<UIAnchor>());
        foreach (var item in anchoredList) {
            // Disabling the anchors stops them repositioning this sub-screen's widgets.
            item.enabled = false;
        }
        m_parentScreen.RegisterSubScreen(gameObject.name, this);
        // Hidden from the start; the parent reveals it in its own Show.
        Hide();
    }

    /** 
	 * First? frame call 
	 */
    public virtual void Start() {
    }
	
	/**
	 * Each time MenuSubScreen is enabled
	 */
	public virtual void OnEnable() {
	}
	
	/**
	 * Each time MenuSubScreen is disabled
	 */
	public virtual void OnDisable() {
	}

	/**
	 * Each frame call
	 */	
	public virtual void Update() {
	}

    public virtual void Show() {
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -50.5f);
		NGUITools.SetActive(gameObject, true);
        // A UIDraggablePanel is required on this object, and its scroll position resets on every
        // Show.
        GetComponent<UIDraggablePanel>().ResetPosition();
        m_panel.Refresh();
    }

    public virtual void Hide() {
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 500.0f);
		NGUITools.SetActive(gameObject, false);
        m_panel.Refresh();
    }
}

/*
 * A base menu screen that routes all its button clicks to its own OnClick and registers with the
 * scene's MenuManager under its GameObject name. Show and Hide move the panel between z -50 and z
 * 500 and toggle it active. They also show or hide every registered sub-screen and raise screen
 * shown or hidden events. OnClick raises a button-pressed event that other listeners can use.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class MenuScreen : MonoBehaviour {
    /** Cache */
    protected MenuManager               m_menuManager;
    protected UIPanel                   m_panel;

    /** Information */
    protected List<MenuSubScreen>       m_subScreens = new List<MenuSubScreen>();

    /**
	 * Called before all Start()
	 */
    public virtual void Awake() {
        m_panel = GetComponent<UIPanel>();
        // Every UIButton and UIImageButton child is wired; an existing UIButtonMessage is reused
        // but retargeted to call OnClick on this screen.
        List<MonoBehaviour> clickableList = new List<MonoBehaviour>();
        clickableList.AddRange(GetComponentsInChildren<UIButton>());
        clickableList.AddRange(GetComponentsInChildren<UIImageButton>());
        foreach (var clickable in clickableList) {
            UIButtonMessage uiml = clickable.gameObject.GetComponent<UIButtonMessage>();
            if (uiml == null) {
                uiml = clickable.gameObject.AddComponent<UIButtonMessage>();
            }
            uiml.target = gameObject;
            uiml.trigger = UIButtonMessage.Trigger.OnClick;
            uiml.functionName = "OnClick";
        }
        // A MenuManager must exist when Awake runs, and this GameObject's name becomes the name
        // SetScreen expects.
        m_menuManager = FindObjectOfType(typeof(MenuManager)) as MenuManager;
        m_menuManager.Register(gameObject.name, this);
    }

    /** 
	 * First? frame call 
	 */
    public virtual void Start() {
        // Each screen starts hidden until the manager shows it.
        Hide();
    }
	
	/**
	 * Each time MenuScreen is enabled
	 */
	public virtual void OnEnable() {
	}
	
	/**
	 * Each time MenuScreen is disabled
	 */
	public virtual void OnDisable() {
	}

	/**
	 * Each frame call
	 */	
	public virtual void Update() {
		
	}

    public virtual void Show(string param = null) {
        transform.localPosition = new Vector3(0, 0, -50.0f);
        NGUITools.SetActive(gameObject, true);
        m_panel.Refresh();
        UITweener[] uiTweeners = GetComponentsInChildren<UITweener>();
        foreach (var uiTweener in uiTweeners) {
            // Tweeners restart from their start state each time the screen appears.
            uiTweener.Reset();
        }
        foreach (var subScreen in m_subScreens) {
            subScreen.Show();
        }
        EventManager.RaiseOnMenuScreenShown(this);
    }

    public virtual void Hide() {
        transform.localPosition = new Vector3(0, 0, 500.0f);
        m_panel.Refresh();
        // Sub-screens are hidden while this object is still active, before it is deactivated.
        foreach (var subScreen in m_subScreens) {
            subScreen.Hide();
        }
        gameObject.SetActive(false);
        m_panel.Refresh();
        EventManager.RaiseOnMenuScreenHidden(this);
    }

    public virtual void RegisterSubScreen(string name, MenuSubScreen subScreen) {
        m_subScreens.Add(subScreen);
    }

    public virtual void OnClick(GameObject button) {
        // Subclasses call this before their own handling, so listeners see every press, including
        // those from sub-screen buttons, which also target this screen.
        EventManager.RaiseOnMenuButtonPressed(this, button.name);
    }

    protected virtual void SetLabelText(string labelName, string text) {
        // Passing true includes inactive children, and every label with a matching name gets the
        // text, not just the first.
        UILabel[] labels = GetComponentsInChildren<UILabel>(true);
        foreach (var label in labels) {
            if (label.name == labelName) {
                label.text = text;
            }
        }
    }
}

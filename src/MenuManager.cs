/*
 * Keeps a registry of named menu screens and a history stack of screen names, so that exactly the
 * top screen is shown. Screens register themselves by GameObject name from their own Awake, and
 * Start then shows m_firstScreen. SetScreen hides the current top, shows the target and pushes it.
 * Back pops, hides and reshows the one beneath.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuManager : MonoBehaviour {
    /** Information */
    public string                       m_firstScreen;

    /// <summary>
    /// Keyed by each screen's GameObject name; registering a name twice logs a warning and keeps
    /// the first screen.
    /// </summary>
    private Dictionary<string, MenuScreen>  m_menuScreens = new Dictionary<string, MenuScreen>();
    /// <summary>
    /// Top of the stack is the screen currently shown.
    /// </summary>
    private Stack<string>                   m_navigationStack = new Stack<string>();

    /**
	 * Called before all Start()
	 */
    public void Awake() {
		// The manager, with its registry and history, survives scene loads.
		DontDestroyOnLoad(gameObject);
	}

    /** 
	 * First? frame call 
	 */
    public void Start() {
        // Start runs after the screens' Awake calls have registered them, so the first screen can
        // be found by name.
        if (m_firstScreen != string.Empty) {
            SetScreen(m_firstScreen);
        }
    }

    /**
	 * Each time MenuManager is enabled
	 */
	public void OnEnable() {
	}
	
	/**
	 * Each time MenuManager is disabled
	 */
	public void OnDisable() {
	}

	/**
	 * Each frame call
	 */	
	public void Update() {
		
	}
    
    ///////////////////////////////////////////////////
    //
    // public
    //
    ///////////////////////////////////////////////////

    public void Register(string name, MenuScreen menuScreen) {
        if (m_menuScreens.ContainsKey(name)) {
            Debug.LogWarning(string.Format("m_menuScreens already contains {0}", name));
        }
        else {
            m_menuScreens.Add(name, menuScreen);
        }
    }

    public MenuScreen GetCurrentScreen() {
        if (m_navigationStack.Count > 0) {
            return m_menuScreens[m_navigationStack.Peek()];
        }
        return null;
    }

    public MenuScreen GetScreen(string name) {
        if (m_menuScreens.ContainsKey(name)) {
            return m_menuScreens[name];
        }
        return null;
    }

    /// <summary>
    /// Navigating to the screen already on top hides and reshows it and pushes a duplicate entry,
    /// so a later Back lands on the same screen.
    /// </summary>
    public void SetScreen(string name, string param = null, bool resetNavigation = false) {
        if (!m_menuScreens.ContainsKey(name)) {
            Debug.LogError(string.Format("Trying to navigate to an unregsitered screen ('{0}')", name));
            return;
        }
        string currentScreen = m_navigationStack.Count > 0 ? m_navigationStack.Peek() : null;
        if (currentScreen != null) {
            m_menuScreens[currentScreen].Hide();
        }
        m_menuScreens[name].Show(param);
        if (resetNavigation) {
            // Clearing happens after Show, leaving the new screen as the only entry, so Back from
            // it logs an error instead of navigating.
            m_navigationStack.Clear();
        }
        m_navigationStack.Push(name);
    }

    public void Back() {
        // Two entries are needed: one to hide and one beneath it to show again.
        if (m_navigationStack.Count <= 1) {
            Debug.LogError(string.Format("MenuManager::Back() called with an undersized stack ({0} screen in history)", m_navigationStack.Count));
            return;
        }
        m_menuScreens[m_navigationStack.Pop()].Hide();
        // The revealed screen gets no param, so whatever was passed when it was first shown is not
        // repeated.
        m_menuScreens[m_navigationStack.Peek()].Show();
    }
}

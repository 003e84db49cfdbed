/*
 * A credits menu screen that shows the game version in its VersionLabel. It returns to the
 * previous screen on Escape or the back button, and opens a web page from its URL button.
 */
using UnityEngine;

public class CreditsScreen : MenuScreen {
    public override void Start () {
		// Searching is not recursive (false), so VersionLabel is looked up directly; the version
		// text is set before base Start hides the screen.
		UILabel label = Utils.FindTransform(transform, "VersionLabel", false).gameObject.GetComponent<UILabel>();
		label.text = Game.VERSION;
        base.Start();
	}

    public override void Update () {
		if (Input.GetKeyDown(KeyCode.Escape)) {
            m_menuManager.Back();
        }
	}
	
	public override void OnClick(GameObject button) {
		base.OnClick(button);
		if (button.name == "BackButton")
		{
			m_menuManager.Back();
		}
		else if (button.name == "ButtonURL")
		{
			Application.OpenURL("http://www.gamestudio.example");
		}
	}
}

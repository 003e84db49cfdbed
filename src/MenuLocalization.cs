/*
 * Replaces a label's text, treated as a lookup key, with its translation on start. If no
 * translation exists, the key is shown in square brackets instead.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class MenuLocalization : MonoBehaviour {
    public void Start () {
		UILabel textLabel = GetComponent<UILabel>();
		// Empty labels are left alone so no lookup happens with an empty key.
		if (!textLabel || textLabel.text == string.Empty) return;
		string translation = StringManager.Instance.GetString(textLabel.text);
		textLabel.text = translation == null ? string.Format("[{0}]", textLabel.text) : translation;
	}
}

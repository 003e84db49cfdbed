/*
 * At Start, turns m_rect, given as fractions of the screen with x and y as its center, into a
 * pixel inset for the GUITexture.
 */
using UnityEngine;

[RequireComponent (typeof (GUITexture))]
[ExecuteInEditMode]
public class TextureScaler : MonoBehaviour
{
	public Rect m_rect = new Rect(0,0,1,1);
	
	void Start()
	{
		Rect absoluteRect = new Rect();
		absoluteRect.width = m_rect.width * Screen.width;
		absoluteRect.height = m_rect.height * Screen.height;
		// On an 800x600 screen, (0.5, 0.5, 0.25, 0.5) gives width 200, height 300, x 300, y 150.
		absoluteRect.x = m_rect.x * Screen.width - absoluteRect.width / 2f;
		absoluteRect.y = m_rect.y * Screen.height - absoluteRect.height / 2f;
		guiTexture.pixelInset = absoluteRect;
	}
}

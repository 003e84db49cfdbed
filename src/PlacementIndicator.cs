/*
 * Shows a marker under the element the player is holding: a core disc, or an arrow for focus
 * beams, plus a range ring when the element has a radius. Grabbing picks which visuals to show,
 * sizes the ring and aims the arrow. Each frame the marker then follows the held element and swaps
 * all three textures between valid and invalid versions based on whether it can be released there.
 * Release, level start and a win drop the element and hide everything.
 */
using UnityEngine;

public class PlacementIndicator : MonoBehaviour
{
	const float RADIUS_SCALE_OFFSET = -0.16f;

	public Texture2D m_radiusValidTexture;
	public Texture2D m_radiusInvalidTexture;
	public Texture2D m_coreValidTexture;
	public Texture2D m_coreInvalidTexture;
	public Texture2D m_arrowValidTexture;
	public Texture2D m_arrowInvalidTexture;

	private GameElement m_element;
	private GameObject m_coreVisual;
	private GameObject m_radiusVisual;
	private GameObject m_arrowVisual;

	public void Awake()
	{
		// The prefab must have children named Core, Radius and Arrow.
		m_coreVisual = transform.FindChild("Core").gameObject;
		m_radiusVisual = transform.FindChild("Radius").gameObject;
		m_arrowVisual = transform.FindChild("Arrow").gameObject;

		m_coreVisual.renderer.enabled = false;
		m_radiusVisual.renderer.enabled = false;
		m_arrowVisual.renderer.enabled = false;
	}

	public void Start()
	{
	}

	public void OnEnable()
	{
		EventManager.OnLevelStarted += OnLevelStarted;
		EventManager.OnLevelWon += OnLevelWon;
		EventManager.OnGameElementGrabbed += OnGameElementGrabbed;
		EventManager.OnGameElementReleased += OnGameElementReleased;
	}

	public void OnDisable()
	{
		EventManager.OnLevelStarted -= OnLevelStarted;
		EventManager.OnLevelWon -= OnLevelWon;
		EventManager.OnGameElementGrabbed -= OnGameElementGrabbed;
		EventManager.OnGameElementReleased -= OnGameElementReleased;
	}

	public void Update()
	{
		if (m_element != null) {
			bool valid = m_element.canRelease;

			m_radiusVisual.renderer.material.mainTexture = valid ? m_radiusValidTexture : m_radiusInvalidTexture;
			m_coreVisual.renderer.material.mainTexture = valid ? m_coreValidTexture : m_coreInvalidTexture;
			m_arrowVisual.renderer.material.mainTexture = valid ? m_arrowValidTexture : m_arrowInvalidTexture;

			Vector3 v = m_element.position;
			// Keeps the marker just above height zero, under the element.
			v.y = 0.01f;
			transform.position = v;
		}
	}

	private void OnLevelStarted(Level level)
	{
		m_element = null;
		m_coreVisual.renderer.enabled = false;
		m_radiusVisual.renderer.enabled = false;
		m_arrowVisual.renderer.enabled = false;
	}

	private void OnLevelWon(Level level)
	{
		m_element = null;
		m_coreVisual.renderer.enabled = false;
		m_radiusVisual.renderer.enabled = false;
		m_arrowVisual.renderer.enabled = false;
	}

	private void OnGameElementGrabbed(GameElement element)
	{
		m_element = element;

		Vector3 v = m_element.position;
		v.y = 0.01f;
		transform.position = v;

		if (element.radius > 0f) {
			// The ring spans the element's diameter less 0.16; a radius of 1.5 gives a scale of
			// 2.84 on both axes.
			m_radiusVisual.transform.localScale = new Vector3(2f * element.radius + RADIUS_SCALE_OFFSET, 1f, 2f * element.radius + RADIUS_SCALE_OFFSET);
			m_radiusVisual.renderer.enabled = true;
		}

		if (element.type == GameElementType.FOCUS_BEAM || element.type == GameElementType.ROTATABLE_FOCUS_BEAM) {
			// The arrow copies the world rotation of the turret child, or of the element itself if
			// no turret is found.
			Transform turret = Utils.FindTransform(element.transform, "turret", true);
			if (turret == null) {
				turret = element.transform;
			}
			m_arrowVisual.transform.localRotation = turret.rotation;
			m_arrowVisual.renderer.enabled = true;

			m_coreVisual.renderer.enabled = false;
		} else {
			m_coreVisual.renderer.enabled = true;
		}
	}

	private void OnGameElementReleased(GameElement element)
	{
		m_element = null;
		m_coreVisual.renderer.enabled = false;
		m_radiusVisual.renderer.enabled = false;
		m_arrowVisual.renderer.enabled = false;
	}
}

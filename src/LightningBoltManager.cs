/*
 * Draws animated lightning along a level's edges with Vectrosity. For each configured bolt type,
 * LightningBoltManager keeps a fixed pool of 48 LightningBolt objects and one discrete VectorLine
 * whose buffers can hold every bolt at its maximum zig count. FixedUpdate keeps a per-type map
 * from Edge to bolt in step with the level's edge set: it frees bolts whose edges are gone, gives
 * free bolts to new visible edges, and sets a looping sound's volume from how many bolts are
 * active. Update then has each active bolt write its jittered segments into the shared buffers and
 * draws each line.
 */
using UnityEngine;
using Vectrosity;
using System.Collections.Generic;

public class LightningBolt {

	/// <summary>
	/// Each bolt has between 1 and 18 zigs, and the manager sizes its buffers from MAX_ZIGS.
	/// </summary>
	public const int MIN_ZIGS = 1;
	public const int MAX_ZIGS = 18;

	private bool m_active;
	private Transform m_source;
	private Transform m_target;

	private Node m_sourceNode;
	private Node m_targetNode;

	private LightningBoltProperties m_properties;

	private bool m_heavy = false;

	private Perlin m_noiseGenerator;

	private bool m_positive = true;

	public LightningBolt(LightningBoltProperties properties) {
		m_active = false;

		m_noiseGenerator = new Perlin();

		m_properties = properties;
	}

	/// <summary>
	/// Writes segments from point startIndex onward and returns the number of points written, or 0
	/// when the bolt is inactive or lacks an end. Widths and colors hold one entry per two-point
	/// segment, so startIndex/2 is this bolt's first segment; startIndex stays even because every
	/// return value is even.
	/// </summary>
	public int Update(Vector3[] positions, float[] widths, Color[] colors, int startIndex, float time) {

		if (!m_active || m_target == null || m_source == null) return 0;

		float distance = (m_source.position - m_target.position).magnitude;

		// The zig count grows with length: a distance of 3 at density 2 gives 6 zigs, while 20
		// would clamp to 18.
		int totalZigs = (int)Mathf.Clamp(distance*m_properties.density, MIN_ZIGS, MAX_ZIGS);

		Vector3 camPosition = Camera.main.transform.position;

		// Each axis moves through the noise at a different multiple of time, so the three offsets
		// do not move together.
		float timeOffsetX = time*m_properties.speed*0.1365143f;
		float timeOffsetY = time*m_properties.speed*1.21688f;
		float timeOffsetZ = time*m_properties.speed*2.5564f;

		// Scales widths by screen height relative to 768 pixels; at 1536 pixels the factor is
		// 8000.
		float camOffset = 4000f*(Screen.height/768f);

		Vector3 zagOffset = Vector3.zero;
		Vector3 zigPosition = m_source.position;

		// Each iteration writes a segment from the previous displaced point to the next one, so 6
		// zigs give 7 segments. The first segment has zero length at the source because the offset
		// at t = 0 fades to nothing.
		for (int i=0;i<=totalZigs;i++) {
			positions[startIndex + 2*i] = zigPosition;

			float t = (float)i/totalZigs;

			zigPosition = Vector3.Lerp(m_source.position, m_target.position, t);

			float camDistance = (camPosition - zigPosition).sqrMagnitude;

			// Width falls with squared camera distance and never drops below 1. Width 1 at 100
			// units (10000 squared) on a 768 pixel screen gives 1/10000*4000*2 = 0.8, raised to 1;
			// heavy bolts use 6 instead of 2.
			widths[startIndex/2 + i] = Mathf.Max(1f, m_properties.width/camDistance*camOffset*(m_heavy ? 6f : 2f));
			colors[startIndex/2 + i] = m_positive ? m_properties.positiveColor : m_properties.negativeColor;

			zagOffset.x = m_noiseGenerator.Noise(timeOffsetX + zigPosition.x, timeOffsetX + zigPosition.y, timeOffsetX + zigPosition.z);
			zagOffset.y = m_noiseGenerator.Noise(timeOffsetY + zigPosition.x, timeOffsetY + zigPosition.y, timeOffsetY + zigPosition.z);
			zagOffset.z = m_noiseGenerator.Noise(timeOffsetZ + zigPosition.x, timeOffsetZ + zigPosition.y, timeOffsetZ + zigPosition.z);

			// Within endSmoothing of either end the offset fades linearly to zero at t = 0 and t =
			// 1, so the bolt starts on the source and ends on the target.
			if (t < m_properties.endSmoothing) {
				zagOffset = Vector3.Lerp(Vector3.zero, zagOffset, t/m_properties.endSmoothing);
			}	else if (t > 1f - m_properties.endSmoothing) {
				zagOffset = Vector3.Lerp(zagOffset, Vector3.zero, (t - (1f - m_properties.endSmoothing))/m_properties.endSmoothing);
			}

			zigPosition += zagOffset*m_properties.scale;

			positions[startIndex + 2*i + 1] = zigPosition;
		}

		// (totalZigs + 1) segments of two points each.
		return totalZigs*2 + 2;
	}

	public bool active { get { return m_active; } set { m_active = value; } }
	public Transform source { get { return m_source; } set { m_source = value; } }
	public Transform target { get { return m_target; } set { m_target = value; } }

	public Node sourceNode { get { return m_sourceNode; } set { m_sourceNode = value; } }
	public Node targetNode { get { return m_targetNode; } set { m_targetNode = value; } }

	public bool heavy { get { return m_heavy; } set { m_heavy = value; } }

	public bool positive { get { return m_positive; } set { m_positive = value; } }
}

[RequireComponent(typeof(AudioSource))]
public class LightningBoltManager : MonoBehaviour {

	/// <summary>
	/// Pool size per bolt type; when every bolt of a type is active, further edges wait.
	/// </summary>
	private const int MAX_BOLTS = 48;
	/// <summary>
	/// Frame divisor for redrawing; with 1, the bolts redraw every frame.
	/// </summary>
	private const int UPDATE_INTERVAL = 1;
	/// <summary>
	/// Count of active bolts at which the electricity sound reaches full volume.
	/// </summary>
	private const int ELECTRICITY_SOUND_STEPS = 7;

	public LightningBoltProperties[] m_boltTypes;

	private VectorLine[] m_vectorLines;
	private float[][] m_vectorLineWidths;
	private Color[][] m_vectorLineColors;

	public AudioClip m_sound;

	private LightningBolt[,] m_lightningBolts;

	/// <summary>
	/// For each bolt type, maps each edge to the active bolt assigned to it.
	/// </summary>
	private Dictionary<Edge, LightningBolt>[] m_edgeMaps;

	private Level m_level;

	private EnergySource m_energySource;

	public void Awake() {
		m_lightningBolts = new LightningBolt[m_boltTypes.Length, MAX_BOLTS];

		for (int t=0;t<m_boltTypes.Length;t++) {
			for (int i=0;i<MAX_BOLTS;i++) {
				m_lightningBolts[t,i] = new LightningBolt(m_boltTypes[t]);
			}
		}

		m_vectorLines = new VectorLine[m_boltTypes.Length];
		m_vectorLineWidths = new float[m_boltTypes.Length][];
		m_vectorLineColors = new Color[m_boltTypes.Length][];
		for (int t=0;t<m_boltTypes.Length;t++) {
			// 48 * (18 * 2 + 2) = 1824 points, enough for every bolt of the type at maximum zigs;
			// widths and colors get half that, one per segment.
			int lines = MAX_BOLTS*(LightningBolt.MAX_ZIGS*2 + 2);

			m_vectorLines[t] = new VectorLine(t.ToString(), new Vector3[lines], m_boltTypes[t].material, m_boltTypes[t].width, LineType.Discrete, Joins.Weld);

			m_vectorLineWidths[t] = new float[lines/2];

			m_vectorLines[t].smoothWidth = true;

			m_vectorLineColors[t] = new Color[lines/2];

			m_vectorLines[t].vectorObject.transform.parent = transform;
		}

		m_edgeMaps = new Dictionary<Edge, LightningBolt>[m_boltTypes.Length];

		for (int t=0;t<m_boltTypes.Length;t++) {
			m_edgeMaps[t] = new Dictionary<Edge, LightningBolt>();
		}

		// The sound loops from the start at zero volume, and only its volume changes afterwards.
		audio.clip = m_sound;
		audio.loop = true;
		audio.volume = 0f;
		audio.Play();
	}

	public void Update() {
		if (Time.frameCount%UPDATE_INTERVAL != 0 || Camera.main == null) return;

		float time = Time.time;

		for (int t=0;t<m_boltTypes.Length;t++) {
			if (m_vectorLines[t] == null) continue;

			int index = 0;
			for (int i=0;i<MAX_BOLTS;i++) {
				if (m_lightningBolts[t,i].active) {
					// Polarity is re-read from both nodes every frame instead of being kept from
					// activation.
					m_lightningBolts[t,i].positive = m_lightningBolts[t,i].targetNode.positive && m_lightningBolts[t,i].sourceNode.positive;
					// index accumulates the points written, so active bolts are packed one after
					// another whatever their pool slots.
					index += m_lightningBolts[t,i].Update(m_vectorLines[t].points3, m_vectorLineWidths[t], m_vectorLineColors[t], index, time);
				}
			}

			m_vectorLines[t].SetWidths(m_vectorLineWidths[t]);
			m_vectorLines[t].SetColors(m_vectorLineColors[t]);
			// Only the points written this frame are drawn, leaving out stale points from earlier
			// frames.
			m_vectorLines[t].drawEnd = index-1;

			m_vectorLines[t].Draw3D();
		}
	}

	public void FixedUpdate() {
		if (m_level == null || !m_level.enabled || m_edgeMaps == null) return;
		
		HashSet<Edge> edges = m_level.edges;

		for (int t=0;t<m_boltTypes.Length;t++) {
			// Removals are collected first because removing from a Dictionary while enumerating
			// its keys throws.
			List<Edge> edgesToRemove = new List<Edge>();
			foreach (Edge e in m_edgeMaps[t].Keys) {
				// A null edge set releases every bolt of the type.
				if (edges == null || !edges.Contains(e)) {
					m_edgeMaps[t][e].active = false;
					m_edgeMaps[t][e].source = null;
					m_edgeMaps[t][e].target = null;
					edgesToRemove.Add(e);
				}
			}

			foreach (Edge e in edgesToRemove) {
				m_edgeMaps[t].Remove(e);
			}

			if (edges != null) {
				foreach (Edge e in edges) {
					// Visibility is checked only when a bolt is assigned. If no bolt is free, no
					// entry is added, so the edge is tried again on the next FixedUpdate.
					if (!m_edgeMaps[t].ContainsKey(e) && e.visible) {
						ActviateLightiningBolt(t, e);
					}
				}
			}
		}

		// A powered source counts as one, plus the active bolts of type 0 only; for example, 3
		// gives 3/7 before easing, and 7 or more gives full volume.
		int activeLB = (m_energySource != null && m_energySource.powered ? 1 : 0);
		for (int i=0;i<MAX_BOLTS;i++) {
			activeLB += (m_lightningBolts[0, i].active ? 1 : 0);
		}

		float normalizedActiveLB = (Mathf.Clamp(activeLB, 0, ELECTRICITY_SOUND_STEPS)/(float)ELECTRICITY_SOUND_STEPS);

		normalizedActiveLB = Easing.Apply(0f, 1f, normalizedActiveLB, 1f, EasingType.OUT_QUADRATIC);

		// Multiplied by time scale, so a time scale of 0 silences the sound.
		audio.volume = Profile.Instance.settings.effectsVolume*normalizedActiveLB*Time.timeScale;
	}

	private void OnEnable() {
		EventManager.OnLevelStarted += OnLevelStarted;
		EventManager.OnLevelEnded += OnLevelEnded;
		EventManager.OnGamePaused += OnGamePaused;
	}

	private void OnDisable() {
		EventManager.OnLevelStarted -= OnLevelStarted;
		EventManager.OnLevelEnded -= OnLevelEnded;
		EventManager.OnGamePaused -= OnGamePaused;
	}

	private void OnLevelStarted(Level level) {
		m_level = level;

		m_energySource = FindObjectOfType(typeof(EnergySource)) as EnergySource;

		for (int t=0;t<m_boltTypes.Length;t++) {
			// Empties the maps and frees every bolt, so the new level starts with none assigned.
			m_edgeMaps[t].Clear();
			for (int i=0;i<MAX_BOLTS;i++) {
				m_lightningBolts[t,i].active = false;
				m_lightningBolts[t,i].source = null;
				m_lightningBolts[t,i].target = null;
			}
		}
	}

	private void OnLevelEnded(Level level) {
		audio.volume = 0f;

		for (int t=0;t<m_boltTypes.Length;t++) {
			m_edgeMaps[t].Clear();
			for (int i=0;i<MAX_BOLTS;i++) {
				m_lightningBolts[t,i].active = false;
				m_lightningBolts[t,i].source = null;
				m_lightningBolts[t,i].target = null;
			}
		}
	}

	private void OnGamePaused() {
		audio.volume = 0f;
	}

    /// <summary>
    /// Returns the first inactive bolt of the type, or null when all MAX_BOLTS are in use.
    /// </summary>
    private LightningBolt GetFreeLightningBolt(int type) {
		for (int i=0;i<MAX_BOLTS;i++) {
			if (!m_lightningBolts[type,i].active) {
				return m_lightningBolts[type, i];
			}
		}
		return null;
	}

	private void ActviateLightiningBolt(int type, Edge edge) {
		LightningBolt lightningBolt = GetFreeLightningBolt(type);
		if (lightningBolt == null) return;
		lightningBolt.active = true;
		lightningBolt.source = edge.source.lightningTarget;
		lightningBolt.target = edge.target.lightningTarget;
		lightningBolt.sourceNode = edge.source;
		lightningBolt.targetNode = edge.target;
		// A heavy bolt, drawn three times wider, needs both end nodes to have a value above 1.
		lightningBolt.heavy = edge.target.value > 1 && edge.source.value > 1;
		lightningBolt.positive = edge.target.positive && edge.source.positive;
		m_edgeMaps[type].Add(edge, lightningBolt);
	}
}

[System.Serializable]
public class LightningBoltProperties {
	public Material material;
	/// <summary>
	/// Zigs per unit of distance between the two ends.
	/// </summary>
	public float density = 2f;
	public float width = 1f;
	public float speed = 1f;
	public float scale = 1f;
	/// <summary>
	/// Fraction of the bolt length at each end over which the noise offset fades to zero.
	/// </summary>
	public float endSmoothing = 0.1f;
	public Color positiveColor = Color.white;
	public Color negativeColor = Color.red;
}

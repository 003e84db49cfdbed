/*
 * Aims a turret toward a nearby energy source and projects a beam from it. The beam links a barrel
 * node to a target node for graph searches. FindNeighbors sphere-casts along the turret's forward
 * axis and shortens the beam at a fence or at the nearest exclusive node. It then gathers the
 * nodes within that length as neighbors.
 */
using System.Collections.Generic;
using UnityEngine;

public class FocusBeam : GameElement
{
	protected const float TURRET_ROTATION_FACTOR = 6.0f;
	protected const float TURRET_ROTATION_STEP = 45.0f;
	protected const float BEAM_MAX_LENGTH = 60.0f;
	private Transform m_turret = null;
	private Transform m_barrel = null;
	protected EnergySource m_energySource = null;
	public float m_beamRadius = 0.75f;
	public float m_aimingInputRadius = 3.0f;
	protected float m_targetAngle = 0.0f;
	protected Node m_barrelNode;
	protected Node m_targetNode;

	public override void Awake()
	{
		base.Awake();
		m_turret = Utils.FindTransform(transform, "turret");
		m_barrel = Utils.FindTransform(transform, "barrel");

		if (m_turret == null)
			m_turret = transform;

		// Requires at least two dummy nodes from the base class. The barrel is permanently linked
		// to the target.
		m_barrelNode = m_dummyNodes[0];
		m_targetNode = m_dummyNodes[1];
		m_barrelNode.gameObject.name = "_barrelNode";
		m_targetNode.gameObject.name = "_targetNode";
		m_barrelNode.neighbors.Add(m_targetNode);
	}

	public void Start()
	{
		m_energySource = FindObjectOfType(typeof(EnergySource)) as EnergySource;
		m_targetAngle = m_turret.localRotation.eulerAngles.y;
	}

	public override void Update()
	{
		base.Update();
		m_barrelNode.transform.position = m_barrel.position;

		// A radius of zero or less disables both aiming and turret rotation.
		if (m_aimingInputRadius > 0.0f)
		{
			if (m_state == State.POWER_ON && m_energySource.powered)
			{
				if ((m_energySource.transform.position - transform.position).magnitude <= m_aimingInputRadius)
				{
					// The angle is the yaw of the vector from the source to the beam. The turret
					// turns to point away from the source.
					float angle = 180.0f / Mathf.PI * Mathf.Atan2(transform.position.x - m_energySource.transform.position.x, transform.position.z - m_energySource.transform.position.z);
					// Snaps the angle to 45° steps: 100 / 45 rounds to 2, giving 90.
					m_targetAngle = TURRET_ROTATION_STEP * Mathf.RoundToInt(angle / TURRET_ROTATION_STEP);
				}
			}

			// This eases toward the target angle each frame. The angle is kept after the source
			// leaves the radius.
			m_turret.localRotation = Quaternion.Slerp(m_turret.localRotation, Quaternion.Euler(0.0f, m_targetAngle, 0.0f), Time.deltaTime * TURRET_ROTATION_FACTOR);
		}
	}

	public override List<Node> FindNeighbors(Graph graph)
	{
		m_neighbors.Clear();
		m_groupedNodes.Clear();

		// An unpowered beam returns no neighbors.
		if (!powered)
			return m_neighbors;

		m_targetNode.gameObject.SetActive(true);
		m_targetNode.positive = true;
		m_targetNode.transform.position = m_turret.position + m_turret.forward * BEAM_MAX_LENGTH;
		m_barrelNode.connected = false;
		m_groupedNodes.Add(m_barrelNode);
		float beamMaxLength = BEAM_MAX_LENGTH;
		RaycastHit hit;

		if (Physics.SphereCast(m_turret.position, m_beamRadius, m_turret.forward, out hit, beamMaxLength, 1 << m_faradayFenceLayer))
		{
			m_targetNode.transform.position = hit.point;
			beamMaxLength = hit.distance;
		}

		RaycastHit[] hits = Physics.SphereCastAll(m_turret.position, m_beamRadius, m_turret.forward, beamMaxLength, 1 << m_gameElementsLogicalLayer);

		for (int i = 0; i < hits.Length; ++i)
		{
			Node node = hits[i].collider.gameObject.GetComponent<Node>();
			
			// Exclusive nodes block the beam. A nearer one moves the target to its lightning point
			// and shortens the cast.
			if (!node.excluded && node.exclusive && node.id != id)
			{
				if (hits[i].distance < beamMaxLength)
				{
					m_targetNode.transform.position = node.lightningTarget.position;
					beamMaxLength = hits[i].distance;
				}

				m_groupedNodes.Add(node);
			}
		}

		// This second cast uses the final length, so non-exclusive nodes beyond a blocker are left
		// out.
		hits = Physics.SphereCastAll(m_turret.position, m_beamRadius, m_turret.forward, beamMaxLength, 1 << m_gameElementsLogicalLayer);

		for (int i = 0; i < hits.Length; ++i)
		{
			Node node = hits[i].collider.gameObject.GetComponent<Node>();
				
			if (!node.excluded && !node.exclusive && node.id != id)
				m_groupedNodes.Add(node);
		}

		m_neighbors.AddRange(m_groupedNodes);
		return m_neighbors;
	}
}

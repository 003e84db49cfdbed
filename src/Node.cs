/*
 * Base graph node component that carries the per-pass state Graph.UpdateConnectivity writes:
 * connected and origin flags and degree sums. Degrees are sums of neighbor values, not edge
 * counts. It also holds the neighbor list and the ignored and grouped node sets, and Reset clears
 * the neighbors, both sets, the flags and the total degree.
 */
using UnityEngine;
using System.Collections.Generic;

public class Node : MonoBehaviour 
{
	protected bool m_origin;
	protected bool m_connected;
	protected bool m_excluded;

	/// <summary>
	/// An exclusive node adds nothing to its neighbors' degrees.
	/// </summary>
	public bool m_exclusive;

	protected int m_degree;
	protected int m_degreeIn;
	protected int m_degreeOut;
	
	protected List<Node> m_neighbors = new List<Node>();

	public int m_value = 1;
	public bool m_positive = true;

	protected HashSet<Node> m_ignoredNodes = new HashSet<Node>();
	protected HashSet<Node> m_groupedNodes = new HashSet<Node>();

	public virtual void Reset()
	{
		m_neighbors.Clear();
		
		m_origin = false;
		m_connected = false;
		m_excluded = false;
		m_degree = 0;

		m_groupedNodes.Clear();
		m_ignoredNodes.Clear();
	}

	public int id
	{
		get {
			// The id is the GameObject's instance ID, not the component's.
			return gameObject.GetInstanceID();
		}
	}

	public virtual bool origin 
	{
		get {
			return m_origin;
		}
		set {
			m_origin = value;
		}
	}

	public bool connected
	{
		get {
			return m_connected;
		}
		set {
			m_connected = value;
		}
	}

	public bool excluded
	{
		get {
			return m_excluded;
		}
		set {
			m_excluded = value;
		}
	}

	public bool exclusive
	{
		get {
			return m_exclusive;
		}
	}

	public int value 
	{ 
		get {
			return m_value;
		}
		set {
			m_value = value;
		}
	}

	public bool positive 
	{ 
		get {
			return m_positive;
		}
		set {
			m_positive = value;
		}
	}

	public Vector3 position
	{
		get {
			return this.transform.position;
		}
	}

	public int degree
	{
		get {
			return m_degree;
		}
		set {
			m_degree = value;
		}
	}

	public int degreeIn
	{
		get {
			return m_degreeIn;
		}
		set {
			m_degreeIn = value;
		}
	}

	public int degreeOut
	{
		get {
			return m_degreeOut;
		}
		set {
			m_degreeOut = value;
		}
	}

	public HashSet<Node> ignoredNodes
	{
		get {
			return m_ignoredNodes;
		}
	}

	public HashSet<Node> groupedNodes
	{
		get {
			return m_groupedNodes;
		}
	}

	public virtual Transform lightningTarget
	{
		get {
			return this.transform;
		}
	}

	public virtual List<Node> neighbors
	{
		get {
			return m_neighbors;
		}
	}

	/// <summary>
	/// The base version returns the stored neighbor list unchanged. UpdateConnectivity ignores the
	/// return value and reads neighbors afterwards, so an override must update that list.
	/// </summary>
	public virtual List<Node> FindNeighbors(Graph graph)
	{
		return m_neighbors;
	}
}

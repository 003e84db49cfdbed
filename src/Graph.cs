/*
 * Holds the node graph and recomputes connectivity from scratch on each call. UpdateConnectivity
 * resets every node's flags and degrees and lets it refresh its neighbors. It then runs a
 * breadth-first search from the non-excluded sources to mark connected nodes and collect the edges
 * it walks, and a second search from the origin to mark nodes reachable from it. Last, it sums
 * weighted degrees over the collected edges. A subclass must create the three collections before
 * the first call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Graph : MonoBehaviour 
{
	protected List<Node> m_nodes;
	protected HashSet<Edge> m_connectedEdges;
	protected List<Node> m_sources;
	protected Node m_origin;
	private Queue<Node> m_BFSqueue = new Queue<Node>();

	protected void UpdateConnectivity()
	{
		// Prepare
		foreach(Node node in m_nodes) {
			node.connected = false;
			node.origin = false;
			node.degree = 0;
			node.degreeIn = 0;
			node.degreeOut = 0;
			node.FindNeighbors(this);
		}
	
		// Find edges connected to sources
		m_BFSqueue.Clear();
		foreach(Node node in m_sources) {
			if (!node.excluded) {
				m_BFSqueue.Enqueue(node);
				node.connected = true;
			}
		}
		m_connectedEdges.Clear();
		while (m_BFSqueue.Count != 0) {
			Node next = m_BFSqueue.Dequeue();
			foreach(Node node in next.neighbors) {
				// Edge equality ignores direction, so the reverse pair met later from the other
				// node's side is not stored a second time.
				m_connectedEdges.Add(new Edge(next, node));
				if (!node.connected) {
					node.connected = true;
					m_BFSqueue.Enqueue(node);
				}
			}
		}
	
		// Find origin neighbors
		m_BFSqueue.Clear();
		if (m_origin && !m_origin.excluded) {
			m_BFSqueue.Enqueue(m_origin);
			m_origin.origin = true;
		}
		while (m_BFSqueue.Count != 0) {
			Node next = m_BFSqueue.Dequeue();
			foreach(Node node in next.neighbors) {
				if (!node.origin) {
					node.origin = true;
					m_BFSqueue.Enqueue(node);
				}
			}
		}

		// Calculate nodes' degree.
		foreach(Edge edge in m_connectedEdges) {
			// Each end gains the other end's value unless that end is exclusive. For an edge from
			// A (value 1) to B (value 2), A's degree and degreeOut rise by 2, and B's degree and
			// degreeIn rise by 1.
			edge.source.degree += edge.target.exclusive ? 0 : edge.target.value;
			edge.target.degree += edge.source.exclusive ? 0 : edge.source.value;
			edge.source.degreeOut += edge.target.exclusive ? 0 : edge.target.value;
			edge.target.degreeIn +=  edge.source.exclusive ? 0 : edge.source.value;
		}
	}

	public HashSet<Edge> edges
	{
		get {
			return m_connectedEdges;
		}
	}

	public List<Node> nodes
	{
		get {
			return m_nodes;
		}
	}
	
	public void AddNodes(List<Node> nodes)
	{
		m_nodes.AddRange(nodes);
	}

	public void AddSources(List<Node> sources)
	{
		m_sources.AddRange(sources);
	}
}

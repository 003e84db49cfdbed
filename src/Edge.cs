/*
 * Undirected link between two nodes: Equals treats A–B and B–A as the same edge and the XOR hash
 * is order-independent, so a HashSet keeps one entry per pair.
 */
using UnityEngine;

public class Edge
{
	public Node source { get; set; }
	public Node target { get; set; }

	public Edge()
	{
	}

	public Edge(Node source, Node target)
	{
		this.source = source;
		this.target = target;
	}

	public bool visible
	{
		get {
			// Hidden when either end is null or the target is grouped with the source; the grouped
			// check only looks at the source's set.
			return source != null && target != null && !source.groupedNodes.Contains(target);
		}
	}

	public override int GetHashCode()
	{
		return source.GetHashCode() ^ target.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		Edge objEdge = obj as Edge;
		if (objEdge == null) {
			return false;
		}

		return ((source == objEdge.source && target == objEdge.target) || (source == objEdge.target && target == objEdge.source));
	}
}

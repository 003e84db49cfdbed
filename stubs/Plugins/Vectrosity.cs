// Stand-in for Vectrosity, the line-drawing plug-in: a line records what it would draw.
using UnityEngine;

namespace Vectrosity
{
	public enum LineType { Continuous, Discrete }

	public enum Joins { Fill, Weld, None }

	public class VectorLine
	{
		public Vector3[] points3;
		public bool smoothWidth;
		public int drawEnd;
		public GameObject vectorObject;
		/// <summary>Points drawn by the last Draw3D (drawEnd + 1 of them).</summary>
		public int drawnPoints;

		public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType, Joins joins)
		{
			points3 = points;
			vectorObject = new GameObject(name);
		}

		public void SetWidths(float[] widths) { }
		public void SetColors(Color[] colors) { }
		public void Draw3D() { drawnPoints = drawEnd + 1; }
	}
}

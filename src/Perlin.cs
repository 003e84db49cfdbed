using UnityEngine;

/// <summary>
/// Smooth 3-D gradient noise in about -1..1. Every instance uses the same permutation, so a point
/// always gives the same value.
/// </summary>
public class Perlin
{
	private const int SIZE = 256;

	private int[] m_permutation = new int[SIZE * 2];

	public Perlin()
	{
		System.Random random = new System.Random(SIZE);
		int[] p = new int[SIZE];
		for (int i = 0; i < SIZE; i++)
		{
			p[i] = i;
		}
		for (int i = SIZE - 1; i > 0; i--)
		{
			int j = random.Next(i + 1);
			int tmp = p[i];
			p[i] = p[j];
			p[j] = tmp;
		}
		for (int i = 0; i < SIZE * 2; i++)
		{
			m_permutation[i] = p[i % SIZE];
		}
	}

	public float Noise(float x, float y, float z)
	{
		int X = Mathf.FloorToInt(x) & (SIZE - 1), Y = Mathf.FloorToInt(y) & (SIZE - 1), Z = Mathf.FloorToInt(z) & (SIZE - 1);
		x -= Mathf.FloorToInt(x);
		y -= Mathf.FloorToInt(y);
		z -= Mathf.FloorToInt(z);
		float u = Fade(x), v = Fade(y), w = Fade(z);
		int[] p = m_permutation;
		int a = p[X] + Y, aa = p[a] + Z, ab = p[a + 1] + Z, b = p[X + 1] + Y, ba = p[b] + Z, bb = p[b + 1] + Z;

		return Mathf.Lerp(Mathf.Lerp(Mathf.Lerp(Grad(p[aa], x, y, z), Grad(p[ba], x - 1, y, z), u),
		                             Mathf.Lerp(Grad(p[ab], x, y - 1, z), Grad(p[bb], x - 1, y - 1, z), u), v),
		                  Mathf.Lerp(Mathf.Lerp(Grad(p[aa + 1], x, y, z - 1), Grad(p[ba + 1], x - 1, y, z - 1), u),
		                             Mathf.Lerp(Grad(p[ab + 1], x, y - 1, z - 1), Grad(p[bb + 1], x - 1, y - 1, z - 1), u), v), w);
	}

	private static float Fade(float t)
	{
		return t * t * t * (t * (t * 6 - 15) + 10);
	}

	/// <summary>
	/// Dot product with one of twelve edge directions of a cube, picked by the hash.
	/// </summary>
	private static float Grad(int hash, float x, float y, float z)
	{
		int h = hash & 15;
		float u = h < 8 ? x : y;
		float v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
		return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
	}
}

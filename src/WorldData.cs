/*
 * Serializable record of a world's index and its first and last level numbers.
 */
using UnityEngine;

[System.Serializable]
public class WorldData
{
	public int index;
	public int firstLevel;
	public int lastLevel;
};

/*
 * Maps level numbers to world entries by scanning each world's inclusive first-to-last level
 * range, then builds names in world-stage form.
 */
using UnityEngine;

public class WorldManager : MonoBehaviour {
    public WorldData[] m_worlds;

    public void Awake() {
    }

    public void Start() {
    }

    public void OnEnable() {
    }

    public void OnDisable() {
    }

    public void Update() {
    }

    public int GetWorldNum() {
        return m_worlds.Length;
    }

    /// <summary>
    /// Matches on each entry's index field, not its array position, and returns the first match.
    /// </summary>
    public WorldData GetWorld(int index) {
        foreach (WorldData world in m_worlds) {
            if (world.index == index) {
                return world;
            }
        }

        return null;
    }

    public int GetWorldIndexForLevel(int levelIndex) {
        foreach (WorldData world in m_worlds) {
            if (levelIndex >= world.firstLevel && levelIndex <= world.lastLevel) {
                return world.index;
            }
        }

        return -1;
    }

    public WorldData GetWorldForLevel(int levelIndex) {
        foreach (WorldData world in m_worlds) {
            if (levelIndex >= world.firstLevel && levelIndex <= world.lastLevel) {
                return world;
            }
        }

        return null;
    }

    public string GetFormattedLevelName(int levelIndex, string prefix = null) {
        int worldIndex = GetWorldIndexForLevel(levelIndex);
        // Both -1 (no world contains the level) and a world index of 0 give an empty name.
        if (worldIndex <= 0) {
            return string.Empty;
        } else {
            // Stage numbering is one-based: with firstLevel 10 and levelIndex 12, world 2 and
            // prefix "W" give "W2-3".
            int stageInWorld = levelIndex - GetWorld(worldIndex).firstLevel + 1;
            return string.Format("{0}{1}-{2}", prefix, worldIndex, stageInWorld);
        }
    }
}

using UnityEngine;

/// <summary>
/// Experience needed for each level. Levels count from 0 here; entry i is the experience at which
/// level i starts, so the first entry is normally 0.
/// </summary>
[CreateAssetMenu]
public class ProgressionCurve : ScriptableObject
{
    public int[] ExperienceThresholds = new int[] { 0 };

    /// <summary>
    /// The number of levels; the last level is MaxLevel - 1 in GetLevel's counting.
    /// </summary>
    public int MaxLevel
    {
        get { return ExperienceThresholds.Length; }
    }

    public int GetLevel(int experience)
    {
        int level = 0;
        while (level + 1 < ExperienceThresholds.Length && experience >= ExperienceThresholds[level + 1])
        {
            ++level;
        }
        return level;
    }

    /// <summary>
    /// Progress (0 to 1) from the current level's start to the next level's, with the experience gained since the
    /// level's start and the experience the level spans (as the HUD shows them, e.g. 30/100); 1 at the last level,
    /// which spans nothing.
    /// </summary>
    public float GetProgress(int experience, out int levelExperience, out int levelSpan)
    {
        int level = GetLevel(experience);
        int levelStartExperience = ExperienceThresholds[level];
        levelExperience = experience - levelStartExperience;
        if (level + 1 >= ExperienceThresholds.Length)
        {
            levelSpan = 0;
            return 1f;
        }
        levelSpan = ExperienceThresholds[level + 1] - levelStartExperience;
        return Mathf.Clamp01((float)levelExperience / levelSpan);
    }
}

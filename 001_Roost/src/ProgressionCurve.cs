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
    /// Progress (0 to 1) from the current level's start to the next level's; 1 at the last level,
    /// where both bounds are the last level's start.
    /// </summary>
    public float GetProgress(int experience, out int levelStartExperience, out int nextLevelExperience)
    {
        int level = GetLevel(experience);
        levelStartExperience = ExperienceThresholds[level];
        if (level + 1 >= ExperienceThresholds.Length)
        {
            nextLevelExperience = levelStartExperience;
            return 1f;
        }
        nextLevelExperience = ExperienceThresholds[level + 1];
        return Mathf.Clamp01((float)(experience - levelStartExperience) / (nextLevelExperience - levelStartExperience));
    }
}

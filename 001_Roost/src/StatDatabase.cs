using UnityEngine;

/// <summary>
/// Lookup asset for stats, with named slots for stats code refers to directly.
/// </summary>
[CreateAssetMenu(menuName = "Databases/StatDatabase")]
public class StatDatabase : ObjectDatabase<Stat>
{
    // Specific stats

    public Stat Stat_Revives_Total;

    public Stat Stat_Enemy_Kills_Total;
}

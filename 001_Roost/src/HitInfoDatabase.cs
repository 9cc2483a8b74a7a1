using UnityEngine;

/// <summary>
/// Lookup asset for hits, with a shared slot used for kill volumes.
/// </summary>
[CreateAssetMenu(menuName = "Databases/HitInfoDatabase")]
public class HitInfoDatabase : ObjectDatabase<HitInfo>
{
	// Generic shared hit info

	public HitInfo KillVolume;
}

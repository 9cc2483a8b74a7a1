/*
 * Designer-editable asset that holds melee and ranged hit curves and two minimum integer
 * thresholds.
 */
using UnityEngine;

[CreateAssetMenu]
public class EngagementData : ScriptableObject
{
    public AnimationCurve MeleeHitCurve = new AnimationCurve();
    public AnimationCurve RangedHitCurve = new AnimationCurve();

    public int MinimumMeleeScore = 10;
    public int MinimumRangedSize = 10;
}

/*
 * Keeps a static registry of blip targets: OnEnable adds this instance and OnDisable removes it,
 * so ActiveBlipTargets lists the enabled ones.
 */
using System.Collections.Generic;
using UnityEngine;


public class MinimapBlipTarget : MonoBehaviour
{
    public MinimapBlip BlipPrefab;
    public bool ShowOrientation;
    public bool AlwaysVisible;

    /// <summary>
    /// Static, so it is shared by all instances; being a HashSet, it ignores a duplicate add.
    /// </summary>
    private static HashSet<MinimapBlipTarget> s_activeBlipTargets = new HashSet<MinimapBlipTarget>();
    public static IEnumerable<MinimapBlipTarget> ActiveBlipTargets
    {
        get { return s_activeBlipTargets; }
    }

    public static bool IsBlipTargetActive(MinimapBlipTarget minimapBlipTarget)
    {
        return s_activeBlipTargets.Contains(minimapBlipTarget);
    }

    private void OnEnable()
    {
        s_activeBlipTargets.Add(this);
    }

    private void OnDisable()
    {
        s_activeBlipTargets.Remove(this);
    }
}

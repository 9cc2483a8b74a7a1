/*
 * Writes the configured value into the shared forced-walking flag in game data and completes at
 * once, so the same action can also turn forcing off.
 */
using UnityEngine;

// ForcePlayerWalkAction
//
// Forces players to walk
public class ForcePlayerWalkAction : TriggeredAction
{
    [SerializeField]
    private bool m_forcePlayerWalk = true;

    protected override void OnActivated()
    {
        GameManager.Instance.GameData.ForcePlayerWalking = m_forcePlayerWalk;
        Complete();
    }
}

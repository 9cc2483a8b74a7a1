using UnityEngine;
using Roost;

// KillAllEnemiesAction
//
// An action that requests that all enemies are killed when triggered
//
public class KillAllEnemiesAction : TriggeredAction
{
    protected override void OnActivated()
    {
        // Only the server may kill enemies; the action completes in the same call.
        Roost.Debug.Assert( ConnectionManager.Instance.IsServer );

        GameManager.Instance.KillAllEnemies();
        Complete();
    }
}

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
        Roost.Debug.Assert( Roost.Singleton_MonoBehaviour<ConnectionManager>.Instance.IsServer );

        Singleton_MonoBehaviour<GameManager>.Instance.KillAllEnemies();
        Complete();
    }
}

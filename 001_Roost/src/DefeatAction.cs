/*
 * On the server, ends the current game mode with GameOver and then completes.
 */
using UnityEngine;

public class DefeatAction : TriggeredAction
{
    protected override void OnActivated()
    {
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);
        Roost.Debug.Assert(GameManager.Instance.Mode != null);

        GameManager.Instance.Mode.GameOver();

        Complete();
    }
}

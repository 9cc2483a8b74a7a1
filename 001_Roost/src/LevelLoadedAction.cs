/*
 * Action that completes as soon as it is activated; its private OnGameStart activates it with a
 * null argument.
 */
using UnityEngine;

public class LevelLoadedAction : TriggeredAction
{
    private void OnGameStart()
    {
        Activate( null );
    }

    protected override void OnActivated()
    {
        Complete();
    }
}

/*
 * Calls Complete as soon as it is activated, with no other work.
 */
using UnityEngine;

public class ActionGroupButtons : TriggeredAction
{
        protected override void OnActivated()
    {
        Complete();
    }
}

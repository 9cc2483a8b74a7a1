/*
 * Sends the configured checkpoint index to the current game mode, if there is one, and always
 * completes.
 */
using UnityEngine;

public class CheckpointAction : TriggeredAction
{
    [SerializeField]
    private int m_index;

    protected override void OnActivated()
    {
        if (GameManager.Instance.Mode != null)
        {
            GameManager.Instance.Mode.Checkpoint(m_index);
        }

        Complete();
    }
}

/*
 * Passes the configured award and the activator to GameManager.ApplyAwardAll, then completes.
 */
using UnityEngine;

public class AwardAction : TriggeredAction
{
    [SerializeField]
    private AwardDefinition m_award;

    protected override void OnActivated()
    {
        if (m_award != null)
        {
            GameManager.Instance.ApplyAwardAll(m_award, Activator);
        }

        Complete();
    }
}

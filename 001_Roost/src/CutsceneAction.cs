using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CutsceneAction : TriggeredAction
{
    [SerializeField]
    private PhotonView m_cutsceneTransform;
    [SerializeField]
    private float m_lengthSeconds = 10.0f;

    protected override void OnActivated()
    {
        // Without a cutscene view, nothing happens.
        if (m_cutsceneTransform != null)
        {
            StartCoroutine(DoCutscene());
        }
    }

    /// <summary>
    /// Completes once the cutscene is over, so the actions waiting on this one move on.
    /// </summary>
    System.Collections.IEnumerator DoCutscene()
    {
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);
        Roost.Debug.Assert(m_cutsceneTransform != null);

        // Transition everyone to the cutscene camera.
        GameManager.Instance.GameData.CutsceneTransformViewID = m_cutsceneTransform.viewID;

        // Wait for the cutscene to be over
        yield return new WaitForSeconds(m_lengthSeconds);

        // Transition everyone back to the real world camera.
        GameManager.Instance.GameData.CutsceneTransformViewID = -1;
        Complete();
    }
}

/*
 * Starts a camera shake at a chosen origin and completes at once, without waiting for the shake to
 * end.
 */
using UnityEngine;

public class CameraShakeAction : TriggeredAction
{
    [Tooltip("The camera shake originates from this position for purposes of falloff. Ignore if using a global camera shake.")]
    [SerializeField]
    private Transform m_centerTransform;

    [SerializeField]
    private CameraShakeDefinition m_cameraShakeDefinition;

    protected override void OnActivated()
    {
        Roost.Debug.Assert(m_cameraShakeDefinition != null);

        // Falls back to this object's own position when no center transform is assigned.
        Vector3 translation = m_centerTransform != null ? m_centerTransform.position : transform.position;

        GameManager.Instance.CameraShake(translation, m_cameraShakeDefinition);

        Complete();
    }
}

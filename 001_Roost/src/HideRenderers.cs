/*
 * During the editor's selected-gizmo pass, sets every child MeshRenderer's enabled flag to
 * m_isVisibleInEditor.
 */
using UnityEngine;

public class HideRenderers : MonoBehaviour
{
    [SerializeField]
    private bool m_isVisibleInEditor = false;

    void OnDrawGizmosSelected()
    {
        if( gameObject.GetComponentsInChildren<MeshRenderer>().Length > 0 )
        {
            MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
            foreach( var renderer in renderers )
            {
                renderer.enabled = m_isVisibleInEditor;
            }
        }
    }
}

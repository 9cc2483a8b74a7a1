/*
 * Holds an interactable object's pivot, prompt text and reach distance, and fires the configured
 * RPC by name on the sender's PhotonView for all clients.
 */
using UnityEngine;

public class Interact : MonoBehaviour
{
    [SerializeField] private Transform m_pivot;

    [SerializeField] private string m_functionToCall = string.Empty;

    [SerializeField] private string m_infoText = string.Empty;

    [SerializeField] private float m_distance = 20F;

    public void GetInteract(Transform sender)
    {
        sender.GetComponent<PhotonView>().RPC(m_functionToCall, PhotonTargets.All, new object[0]);
    }

    public string GetInfoText()
    {
        return m_infoText;
    }

    public Transform GetPivot()
    {
        return m_pivot;
    }

    public float GetDistance()
    {
        return m_distance;
    }
}

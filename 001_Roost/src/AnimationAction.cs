/*
 * The server tells every client, including late joiners through the buffered RPC, to play the
 * animation, then completes without waiting for it to finish.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class AnimationAction : TriggeredAction
{
    [SerializeField]
    private Animation m_animation;

    protected override void OnActivated()
    {
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);

        PhotonView photonView = GetComponent<PhotonView>();

        Roost.Debug.Assert(photonView != null);

        photonView.RPC("PlayAnimation", PhotonTargets.AllBuffered, new object[0]);

        Complete();
    }

    [PunRPC]
    private void PlayAnimation()
    {
        if (m_animation != null)
        {
            m_animation.Play();
        }
    }
}

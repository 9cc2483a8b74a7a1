using Roost;
using UnityEngine;

/// <summary>
/// An item dropped into the world when an entity dies (EntityPickupSpawner). The first living player
/// to touch it collects it: the server gives the player its PickupData's award and removes it, and
/// the health is added where that player's character is controlled.
/// </summary>
public class Pickup : BaseEntity
{
    [SerializeField]
    private PickupData m_pickupData;

    private bool m_collected;

    private void OnTriggerEnter(Collider other)
    {
        PlayerCharacter player = other.GetComponent<PlayerCharacter>();
        if (m_collected || player == null || player.IsDead || m_pickupData == null || !ConnectionManager.Instance.IsServer)
        {
            return;
        }

        m_collected = true;
        photonView.RPC("Collect_RPC", PhotonTargets.All, player.photonView.viewID);
        if (m_pickupData.Award != null && player.Data != null)
        {
            GameManager.Instance.ApplyAward(player.Data, m_pickupData.Award, true);
        }
        GameManager.Instance.NetworkDestroyEntity(this);
    }

    [PunRPC]
    private void Collect_RPC(int playerViewID)
    {
        PlayerCharacter player = Util.GetComponentFromPhotonViewID<PlayerCharacter>(playerViewID);
        if (player != null)
        {
            // Only the client that controls the character changes its health.
            player.Stats.AddHealth(m_pickupData.Health);
        }
    }
}

/*
 * Activates once every valid player's character has entered the trigger. Entries are never removed
 * on exit, so players may arrive one after another.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(Collider))]
public class AllPlayerTrigger : Trigger
{
    private HashSet<PlayerCharacter> m_players = new HashSet<PlayerCharacter>();

    private void OnTriggerEnter(Collider other)
    {
        PlayerCharacter player = other.gameObject.GetComponent<PlayerCharacter>();
        if (player != null && !Activated)
        {
            m_players.Add(player);

            // Players with ValidPlayer false are skipped, so for example two valid players out of
            // four slots need only those two entries.
            if (GameManager.Instance.GameData.Players.All(x => !x.ValidPlayer || m_players.Contains(x.GetPlayerCharacter())))
            {
                ActivateTrigger();
            }
        }
    }
}

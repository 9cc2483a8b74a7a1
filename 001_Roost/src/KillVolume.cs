using UnityEngine;


// KillVolume
//
// An object within the game that kills any other entity that enters it
public class KillVolume : MonoBehaviour
{
    [SerializeField]
    private Attack m_attack;

    public Attack GetAttack()
    {
        // A missing attack is only asserted, so it is returned as null.
        Roost.Debug.Assert( m_attack != null );
        return m_attack;
    }
}

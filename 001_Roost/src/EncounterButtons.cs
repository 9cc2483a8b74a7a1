using UnityEngine;


/// <summary>
/// This has no members, so adding it changes nothing at run time.
/// </summary>
public class EncounterButtons : MonoBehaviour
{
}

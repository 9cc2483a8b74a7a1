using UnityEngine;

using System.Linq;

// EncounterRev2
//
// Placed in the world area where you want enemies to appear
// Designers put this in the editor
// 
// Works a little like the old one, except we include groupings of enemies with timed delays between spawns
// Encounter2 triggers all the groups, and depending on how the data is set up, they happen together or cascade from
// a set delay
// 
public class EncounterRev2 : MonoBehaviour
{
}

/*
 * Asset listing pickup data entries, looked up by ID through ObjectDatabase.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/PickupData Database")]
public class PickupDataDatabase : ObjectDatabase<PickupData>
{
}

/*
 * Asset listing AlertMessage entries, looked up by ID through the ObjectDatabase base.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/AlertMessageDatabase")]
public class AlertMessageDatabase : ObjectDatabase<AlertMessage>
{
}

/*
 * Asset listing input bindings, looked up by ID through ObjectDatabase.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/InputBindingDatabase")]
public class InputBindingDatabase : ObjectDatabase<InputBinding>
{
}

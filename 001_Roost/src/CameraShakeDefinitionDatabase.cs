/*
 * Asset listing camera shake definitions, exposing small, medium and large defaults as fields.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/CameraShakeDefinitionDatabase")]
public class CameraShakeDefinitionDatabase : ObjectDatabase<CameraShakeDefinition>
{
	public CameraShakeDefinition DefaultSmall;
	public CameraShakeDefinition DefaultMedium;
	public CameraShakeDefinition DefaultLarge;
}

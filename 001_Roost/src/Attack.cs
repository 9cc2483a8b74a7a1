/*
 * Asset bundling an attack's sphere collider, hit data and ranged layer mask.
 */
using UnityEngine;


[CreateAssetMenu]
public class Attack : ScriptableObject
{
    public SphereCollider Collider;

    public HitInfo HitInfo;

	public LayerMask RangedLayerMask = 0;
}

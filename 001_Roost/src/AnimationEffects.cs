/*
 * Spawns a prefab when an animation event calls SpawnPrefab: the event's string parameter picks a
 * named hardpoint and its object reference supplies the prefab. If no key matches, or the match
 * has no Point, the prefab spawns on this object's own transform; a missing or non-GameObject
 * prefab only logs an error.
 */
using Roost;
using UnityEngine;
using System;
using System.Linq;

public class AnimationEffects : MonoBehaviour
{
	[Serializable]
	public class HardpointIdentity
	{
		public string Key;

		public Transform Point;
	}
	[SerializeField] HardpointIdentity[] m_prefabIdentities = new HardpointIdentity[0];

	void SpawnPrefab(AnimationEvent animEvent)
	{
		Roost.Debug.Assert(animEvent != null);

		Roost.Debug.Assert(m_prefabIdentities != null);

		// Default to the transform of the gameobject
		Transform root = transform;
		// With duplicate keys the first array entry wins.
		HardpointIdentity result = m_prefabIdentities.FirstOrDefault(identity => identity.Key == animEvent.stringParameter);

		// If there's an offset for this, use it instead
		if(result != null && result.Point != null)
		{
			root = result.Point;
		}

		Roost.Debug.Assert(root != null);

		GameObject prefab = animEvent.objectReferenceParameter as GameObject;

		if(prefab != null)		
		{
			prefab.transform.InstantiatePrefabOnSpawnPoint(root, null);
		}
		else
		{
			UnityEngine.Debug.LogError("Couldn't create effect from animation event because no effect prefab was provided!");
		}
	}	
}

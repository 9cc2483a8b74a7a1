/*
 * On start, spawns an optional effect prefab facing this object's forward, then pushes away each
 * rigidbody within m_radius whose collider's GameObject is tagged Projectile.
 */
using UnityEngine;

public class ExplosiveForce : MonoBehaviour
{
	[SerializeField] GameObject m_fxPrefab;
	[SerializeField] float m_radius = 2.0f;
	[SerializeField] float m_power = 350.0f;
	[SerializeField] float m_upBias = 0.5f; //Between 0.0f and 1.0f
	void Start()
	{
		if (m_fxPrefab != null)
		{
			Instantiate(m_fxPrefab, transform.position, Quaternion.LookRotation(transform.forward));
		}

		Collider[] colliders = Physics.OverlapSphere(transform.position, m_radius);

		foreach (Collider hit in colliders)
		{
			// GetComponent looks only on the collider's own GameObject, not on a parent's
			// rigidbody.
			Rigidbody rb = hit.GetComponent<Rigidbody>();

			if (rb != null)
			{
				if(hit.gameObject.tag == "Projectile")
				{
					rb.AddExplosionForce(m_power, transform.position, m_radius, m_upBias);
				}
			}
		}
	}
}

/*
 * Plays the audio source when this object hits the terrain layer, once only unless
 * m_canOnlyPlayOnce is cleared.
 */
using UnityEngine;

public class BounceSound : MonoBehaviour
{
	[SerializeField] AudioSource m_audioSource;

	[SerializeField] bool m_canOnlyPlayOnce = true;

	bool m_hasPlayed;

	private void OnCollisionEnter(Collision hit)
	{
		if (hit.gameObject.layer == GameManager.Instance.Layers.TerrainLayer)
		{
			if (!m_canOnlyPlayOnce || (m_canOnlyPlayOnce && !m_hasPlayed))
			{
				Roost.Debug.Assert(m_audioSource != null);
				// Stopping first restarts the clip from its beginning on repeat bounces.
				m_audioSource.Stop();
				m_audioSource.Play();
				m_hasPlayed = true;
			}
		}
	}
}

/*
 * After an optional delay, fades the _Opacity float on every material of the listed renderers from
 * the starting to the ending value over m_dissolveInSeconds, updating once per frame, when
 * m_dissolveAtStart is set.
 */
using System.Collections;
using Roost;
using UnityEngine;

public class DissolveMaterial : MonoBehaviour
{
	[SerializeField] bool m_destroyAfterFading;

	[SerializeField] float m_delaySeconds;

	[SerializeField] float m_endingValue;
	
	[SerializeField] Renderer[] m_renderers = new Renderer[0];
	[SerializeField] bool m_dissolveAtStart = true;
	[SerializeField] float m_dissolveInSeconds = 1.0f;
	[SerializeField] float m_startingValue = 1.0f;

	private void Start()
	{
		if(m_dissolveAtStart)
		{		
			StartCoroutine(DissolveSetup());
		}
	}

	IEnumerator DissolveSetup()
	{
		yield return new WaitForSeconds(m_delaySeconds);

		Timer dissolveTimer = new Timer(m_dissolveInSeconds);

		while (!dissolveTimer.HasElapsed)
		{
			foreach (var renderer in m_renderers)
			{
				foreach(var material in renderer.materials)
				{
					material.SetFloat("_Opacity", Mathf.Lerp(m_startingValue, m_endingValue, dissolveTimer.Progress01));
				}
			}

			yield return new WaitForEndOfFrame();
		}
		
		if(m_destroyAfterFading)
		{
			// The destroy is scheduled a further m_dissolveInSeconds after the fade loop has
			// already ended.
			Destroy(gameObject, m_dissolveInSeconds);            
		}
	}
}

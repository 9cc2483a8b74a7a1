/*
 * Briefly squashes this object's x and y scale for 0.15 seconds, then resets both to 1.
 */
using UnityEngine;
using System.Collections;

public class BodyStutter : MonoBehaviour
{
	const float StutterTime = 0.15f;

	public void QuickStutter()
	{
		StartCoroutine(Stutter_Coroutine());
	}

	IEnumerator Stutter_Coroutine()
	{
		float timer = 0;

		while (timer <StutterTime)
		{
			// Time.time × 30 through PingPong repeats every 2/30 s, so the 0.8–1 scale cycles
			// about twice in the window.
			float lerpVal = Mathf.PingPong(30 * Time.time, 1f);
			var newScale = transform.localScale;
			newScale.x = newScale.y = Mathf.Lerp(0.8f, 1f, lerpVal);
			transform.localScale = newScale;
			yield return new WaitForEndOfFrame();
			timer += Time.deltaTime;
		}

		// The pulse ends at full size.
		var endScale = transform.localScale;
		endScale.x = endScale.y = 1f;
		transform.localScale = endScale;
	}
}

/*
 * Dims this object's Light from its current intensity to zero over a set time, starting as the
 * object starts.
 */
using Roost;
using System.Collections;
using UnityEngine;

public class LightFade : MonoBehaviour {

    [SerializeField]
    private float m_fadeTimeSeconds = 1.00F;

	// Use this for initialization
	private IEnumerator Start ()
    {
        Light light = GetComponent<Light>();
        Roost.Debug.Assert(light != null);

        float startIntensity = light.intensity;
        Timer timer = new Timer(m_fadeTimeSeconds);
        while (!timer.HasElapsed)
        {
            light.intensity = Mathf.Lerp(startIntensity, 0.00F, timer.Progress01);
            yield return new WaitForEndOfFrame();
        }
        // The last loop frame's progress can fall short of one, so zero is forced here.
        light.intensity = 0.00F;
    }
	
}

using Roost;
using UnityEngine;

[CreateAssetMenu()]
public class CameraShakeDefinition : DatabaseScriptableObject
{
    /// <summary>
    /// Flag for a shake that is not tied to a source position.
    /// </summary>
    public bool IsGlobal = false;

    // Shake magnitude multiple (shake power and so on)
    [Range(0f, 2f)]
    public float Magnitude = 0.3f;

    [Range(0f, 10f)]
    public float AngularMagnitude = 1;

	/// <summary>
	/// Shape of the shake over LengthSeconds, scaled by Magnitude.
	/// </summary>
	public AnimationCurve MagnitudeCurve = new AnimationCurve();

    // Time in which the shaking takes place
    public float LengthSeconds = 0.3f;

    // The distance between camera and the object when the shake begins to decrease, i.e. noticeably weaken
    public float FalloffStartDistance = 2f;

    // The maximum distance at which shaking is visible, after which it is completely extinguished
    public float FalloffEndDistance = 10f;
};

/*
 * Scores a candidate target from its angle off the forward direction and its distance. Each is
 * normalised to 0–1, passed through its own curve, and blended by a weight the caller's flag
 * selects; targets at or beyond the range or the angle cutoff score 0. The threshold, improvement
 * and windup values are only exposed here for callers to compare scores against.
 */
using UnityEngine;

using Random = UnityEngine.Random;

[CreateAssetMenu]
public class AutotargetData : ScriptableObject
{	
	[SerializeField] AnimationCurve m_angleCurve = new AnimationCurve();

	[SerializeField] AnimationCurve m_distanceCurve = new AnimationCurve();

	[SerializeField] float m_autotargetDistance = 5.0f;

	[SerializeField] float m_angleCutoffDegrees = 90.0f;

	[SerializeField] float m_fullAngleWeight = 0.5f;

	[SerializeField] float m_reducedAngleWeight = 0.25f;

    [SerializeField, Tooltip("How high do we need to score to qualify as a valid target?")]
    private float m_targetValue = 0.3f;

    [Tooltip("How much better does a target need to be before we change targets?"), SerializeField]
    private float m_targetImprovement = 0.1f;

    [SerializeField, Tooltip("Multiply the target's score by this amount if they're winding up for an attack.")]
    private float m_windupModifier = 1.25f;

    public float TargetValue { get { return m_targetValue; } }

    public float TargetImprovement { get { return m_targetImprovement; } }

    public float WindupModifier { get { return m_windupModifier; } }

	public float EvaluateTarget(Vector3 targetPosition, Vector3 position, Vector3 forward, bool useFullAngleWeight)
	{
		float angle = Vector3.Angle(forward, targetPosition - position);

		float distance = Vector3.Distance(targetPosition, position);

		// Example with defaults: a target 2.5 units away at 45 degrees gives 0.5 for both; with
		// full weight the score is angleCurve(0.5)*0.5 + distanceCurve(0.5)*0.5.
		if (distance >= m_autotargetDistance || angle >= m_angleCutoffDegrees)
		{
			return 0.0f;
		}

		float anglePercent = Mathf.Clamp(angle, 0.0f, m_angleCutoffDegrees) / m_angleCutoffDegrees;

		float angleValue = m_angleCurve.Evaluate(anglePercent);

		distance = Mathf.Clamp(distance, 0.0f, m_autotargetDistance) / m_autotargetDistance;

		float angleWeight = useFullAngleWeight ? m_fullAngleWeight : m_reducedAngleWeight;

		float distanceWeight = 1.0f - angleWeight;

		return (angleValue * angleWeight) + m_distanceCurve.Evaluate(distance) * distanceWeight;
	}
}

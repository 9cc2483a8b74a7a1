/*
 * Third-person orbit camera that each frame adds yaw and pitch from mouse or gamepad input, scaled
 * by the profile's sensitivities. It places itself at a rotated height and distance offset from
 * the follow target and pulls in when geometry blocks the line from the target. It eases toward
 * that pose with Slerp, and with a lock target its yaw is taken from the direction to that target.
 * The m_canSpeedSet flag makes it snap instead of easing and skips the obstruction test;
 * SetLockTarget sets it for one frame and CalculateTargetPositionAndRotation sets it while it
 * computes a pose. Shake adds random position jitter and roll on a separate coroutine keeper.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Roost;
using Debug = Roost.Debug;

[PersistantSingleton]
public class RWBYCamera : Singleton_MonoBehaviour<RWBYCamera> 
{
	private const int CameraShakeDistanceCap = 20;
	private const float TargetSmoothSpeed = 15f;
	
	[System.Serializable]
	public class DebugUI
	{
	}
	
	[SerializeField]
	private Camera m_camera = null;

	[SerializeField]
	private float m_addX = 0f;

	[SerializeField]
	private DepthOfFieldScatter m_depthOfField = null;
	
	[SerializeField]
	private LayerMask m_layerMask = new LayerMask();
	
	[SerializeField]
	private float m_smoothSpeed = TargetSmoothSpeed;
	
	private bool m_canSpeedSet = false;

	/// <summary>
	/// Negative because the offset points along local -Z, behind the target; Awake replaces it with
	/// GlobalSettings.CameraDistance.
	/// </summary>
	private float m_distance = -12f;
	private float m_height = 1f;
    
	private Vector3 m_lastPosition = Vector3.zero;

	[SerializeField]
	private Transform m_followTarget = null;
	private Vector3 m_characterPosition = Vector3.zero;
	private Transform m_lockTarget = null;
	/// <summary>
	/// m_x is yaw and m_y is pitch, both in degrees; pitch is clamped to 0..34 every frame.
	/// </summary>
	private float m_x;
	private float m_y;
	private float m_deadRot;
	private float m_addHeight;
	/// <summary>
	/// Added to the blocked distance so the camera sits short of the surface: a hit 5 units out
	/// gives 4.42.
	/// </summary>
	private float m_realignOffset = -0.58f;
	private float m_baseFOV = 35f;

	private CoroutineKeeper m_shakeCoroutineKeeper = null;

	public Camera Camera { get { return m_camera; }}
	public DepthOfFieldScatter DepthOfField { get { return m_depthOfField; } }

	/// <summary>
	/// Setup runs only when InitializeSingletonInstance returns true.
	/// </summary>
	private void Awake()
	{
		if(!InitializeSingletonInstance(this))
		{
			return;
		}
		
		Debug.Assert(m_camera != null);
		m_distance = GlobalSettings.CameraDistance;
		m_height = GlobalSettings.CameraHeight;

		m_shakeCoroutineKeeper = CoroutineKeeper.Create();
	}

	private void Start()
	{
		m_baseFOV = m_camera.fieldOfView;
		// Makes the camera render a depth texture that image effects such as the depth of field
		// can sample.
		m_camera.depthTextureMode = DepthTextureMode.Depth;
	}

	private void OnDisable()
	{
	}

	private void OnDestroy()
	{
	}

	/// <summary>
	/// Unity also sends a Reset message in the editor when the component is added or reset.
	/// </summary>
	public void Reset()
	{
		enabled = true;

		if (transform.parent != null)
		{
			transform.SetParent(null);
		}
	}

	private void Update()
	{
		if (m_followTarget != null)
		{
			if(GameManager.Instance.State.AllowPlayerControl())
			{
				float invertCamera = ApplicationManager.Instance.Profile.Settings.InvertCamera ? -1f : 1f;

				if(ApplicationManager.Instance.PlayerInput.IsUsingKeyboardAndMouse)
				{
					// The 0..1 profile setting picks a point between the min and max: with min 1
					// and max 5, 0.5 gives 3.
					float mouseLookSensitivity = Mathf.Lerp(GlobalSettings.MinMouseLookSensitivity, GlobalSettings.MaxMouseLookSensitivity, ApplicationManager.Instance.Profile.Settings.CameraMouseSensitivity);

					m_x += ApplicationManager.Instance.PlayerInput.MouseCamera.X * mouseLookSensitivity;
					// Pitch input is negated, and InvertCamera flips it once more.
					m_y += ApplicationManager.Instance.PlayerInput.MouseCamera.Y * -mouseLookSensitivity * invertCamera;
				}
				
				if (ApplicationManager.Instance.PlayerInput.IsUsingGamepad)
				{
					float analogLookSensitivity = Mathf.Lerp(GlobalSettings.MinAnalogLookSensitivity, GlobalSettings.MaxAnalogLookSensitivity, ApplicationManager.Instance.Profile.Settings.CameraAnalogSensitivity);
					
					m_x += ApplicationManager.Instance.PlayerInput.AnalogCamera.X * analogLookSensitivity;
					m_y += ApplicationManager.Instance.PlayerInput.AnalogCamera.Y * -analogLookSensitivity * invertCamera;
				}
			}

			// Keeps the camera from dropping below the target's height and caps the downward view
			// at 34 degrees.
			m_y = Mathf.Clamp(m_y, 0, 34f);
			Vector3 followPosition = m_followTarget.position;
			
			Quaternion rotation = Quaternion.Euler(m_y, m_x + m_addX, 0);
			// With identity rotation, height 1 and distance -12, the camera goal is the target
			// plus (0, 1, -12).
			Vector3 position = rotation * new Vector3(0, m_height + m_addHeight, m_distance) + followPosition;
			
			if (m_lockTarget != null)
			{
				Vector3 targetDirection = m_lockTarget.position - transform.position;
				Quaternion lockRotation = Quaternion.LookRotation(targetDirection);
				// Yaw is taken from the direction from the camera, not from the follow target, to
				// the lock target, and it replaces any yaw input this frame.
				m_x = lockRotation.eulerAngles.y;
			    
				if (m_canSpeedSet == false)
				{
					// While the target moves, this stores an anchor equal to the camera position
					// minus the offset; once it stops, the camera orbits that stored anchor
					// instead.
					if (m_characterPosition != m_followTarget.position)
					{
						m_lastPosition = transform.position - rotation * new Vector3(0, m_height, m_distance);
						m_characterPosition = followPosition;
					}
					else
					{
						position = rotation * new Vector3(0, m_height, m_distance) + m_lastPosition;
					}
				}
				else
				{
					position = rotation * new Vector3(0, m_height + m_addHeight, m_distance) + followPosition;
				}
				
				// The smoothing speed drifts toward 10 while locked and toward 15 otherwise; these
				// values are far below 180, so LerpAngle behaves like a plain Lerp.
				m_smoothSpeed = Mathf.LerpAngle(m_smoothSpeed, 10f, Time.deltaTime);
			}
			else
			{
				m_lastPosition = transform.position - rotation * new Vector3(0, m_height, m_distance);
				m_smoothSpeed = Mathf.LerpAngle(m_smoothSpeed, TargetSmoothSpeed, Time.deltaTime);
			}
			
			// The obstruction test runs from the target to the ideal spot without the extra
			// height, against m_layerMask, and is skipped while snapping.
			Vector3 targetPos = rotation * new Vector3(0, m_height, m_distance) + followPosition;
			Vector3 start = m_followTarget.position;
			RaycastHit hit = new RaycastHit();
			
			if (m_canSpeedSet == false && Physics.Linecast(start, targetPos, out hit, m_layerMask))
			{
				float distance = Vector3.Distance(start, hit.point) + m_realignOffset;
				Quaternion lockedRotation = Quaternion.Euler(m_y, m_x + m_addX, 0);
			    
				if (m_lockTarget == null)
				{
					position = rotation * new Vector3(0, m_height + m_addHeight, -distance) + followPosition;
				}
				else
				{
					position = lockedRotation * new Vector3(0, m_height + m_addHeight, -distance) + followPosition;
					// When locked and blocked, an extra slow step at 0.5 × deltaTime runs before
					// the normal easing below.
					transform.rotation = Quaternion.Slerp(transform.rotation, rotation, 0.5f * Time.deltaTime);
					transform.position = Vector3.Slerp(transform.position, position, 0.5f * Time.deltaTime);
				}
			}
			
			if(m_canSpeedSet)
			{
				transform.rotation = rotation;
				transform.position = position;
			}
			else
			{
				// Covers m_smoothSpeed × deltaTime of the remaining gap each frame: 15 × 0.016 is
				// 0.24.
				transform.rotation = Quaternion.Slerp(transform.rotation, rotation, m_smoothSpeed * Time.deltaTime);
				transform.position = Vector3.Slerp(transform.position, position, m_smoothSpeed * Time.deltaTime);
			}
			
			if (m_deadRot != 0)
			{
				// A non-zero m_deadRot adds a steady yaw drift, in degrees per second, to m_addX.
				m_addX += m_deadRot * Time.deltaTime;
			}
		}
	}

	public void SetFollowTarget(Transform followTarget)
	{
		m_followTarget = followTarget;
		// Yaw starts 90 degrees below the target's heading and pitch starts level.
		m_x = m_followTarget.eulerAngles.y - 90;
		m_y = 0;
	}

	public void SetLockTarget(Transform lockTarget)
	{
		Debug.Assert(lockTarget != null);
		m_lockTarget = lockTarget;
		// Snapping for one frame makes the camera jump straight to the framing of the new lock.
		StartCoroutine(SpeedSet());
	}

	/// <summary>
	/// Forces a snap and runs Update synchronously to get the pose with no easing, then restores
	/// the transform, the follow target and the flag. m_x and m_y keep the values set by
	/// SetFollowTarget, and any player input this frame is applied as well.
	/// </summary>
	public void CalculateTargetPositionAndRotation(Transform followTarget, out Vector3 targetPosition, out Quaternion targetRotation)
	{
		Debug.Assert(followTarget != null);
		Transform oldFollowTarget = m_followTarget;
		Vector3 oldPosition = transform.position;
		Quaternion oldRotation = transform.rotation;

		SetFollowTarget(followTarget);
		m_canSpeedSet = true;
		Update();
		
		targetPosition = transform.position;
		targetRotation = transform.rotation;

		transform.position = oldPosition;
		transform.rotation = oldRotation;

		m_followTarget = oldFollowTarget;
		m_canSpeedSet = false;
	}

	public void CancelLockTarget()
	{
		m_lockTarget = null;
	}
	
	public void SetSmoothSpeed(float newSmoothSpeed)
	{
		m_smoothSpeed = newSmoothSpeed;
	}

	private void SetAdditionalX(float newAddX)
	{
		m_addX = newAddX;
	}

	private IEnumerator SpeedSet()
	{
		m_canSpeedSet = true;
		yield return new WaitForEndOfFrame();
		m_canSpeedSet = false;
	}

	public void SetFocalState(bool state, float time)
	{
		// Focus narrows the view to 90% of the base: 35 becomes 31.5.
		m_camera.fieldOfView = !state ? m_baseFOV : m_baseFOV * 0.9f;
	}
	
	private IEnumerator FocalPop(float newFieldOfView, float inTime)
	{
		if(newFieldOfView != m_camera.fieldOfView)
		{
			float currentFieldOfView = m_camera.fieldOfView;
			float timer = 0f;
			
			// With inTime of zero the loop never runs and the field of view stays unchanged.
			while(timer < inTime)
			{
				timer += Time.deltaTime;
				m_camera.fieldOfView = MathFX.Sinerp(currentFieldOfView, newFieldOfView, timer / inTime);
				
				yield return new WaitForEndOfFrame();
			}
		}
	}
	
	public void Shake(Vector3 center, CameraShakeDefinition cameraShakeDefinition)
	{
		m_shakeCoroutineKeeper.StartCoroutine(Shake_Coroutine(center, cameraShakeDefinition));
	}
	
	private IEnumerator Shake_Coroutine(Vector3 center, CameraShakeDefinition cameraShakeDefinition)
	{
		Debug.Assert(cameraShakeDefinition != null);
		
		
		Timer timer = new Timer(cameraShakeDefinition.LengthSeconds);
		
		System.Action<float> setLocalEulerZ = (z) =>
		{
			Vector3 localEulerAngles = transform.localEulerAngles;
			localEulerAngles.z = z;
			transform.localEulerAngles = localEulerAngles;
		};

		while (!timer.HasElapsed)
		{
			// Strength is the magnitude curve at the elapsed fraction times a distance falloff
			// that is weaker farther from the center; global shakes ignore distance.
			float timeScalar = cameraShakeDefinition.MagnitudeCurve.Evaluate(timer.Progress01);
			float distance = Vector3.Distance(transform.position, center);
			float distanceScalar = 1.0f - Util.MapToRange01(distance, cameraShakeDefinition.FalloffStartDistance, cameraShakeDefinition.FalloffEndDistance);
			
			if(cameraShakeDefinition.IsGlobal)
			{
				distanceScalar = 1.0f;
			}

			// The offset is added on top of wherever Update placed the camera, which eases it back
			// each frame.
			transform.localPosition = transform.localPosition + Random.insideUnitSphere * cameraShakeDefinition.Magnitude * distanceScalar * timeScalar;
			setLocalEulerZ(Random.Range(-1f, 1f) * cameraShakeDefinition.AngularMagnitude * distanceScalar * timeScalar);

			yield return new WaitForEndOfFrame();
		}

		// Clears the roll once the shake ends so no tilt is left behind.
		setLocalEulerZ(0f);
	}
}

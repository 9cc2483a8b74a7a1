/*
 * A screen-space marker widget made of an icon, a label and a set of graphics tinted together. Two
 * optional settings blocks let it scale and fade between a near and a far distance. The settings
 * are only data here; POITarget reads them each frame to place and style the widget.
 */
using UnityEngine;
using UnityEngine.UI;

public class POI : MonoBehaviour
{
	[System.Serializable]
	public class DistanceScaleData
	{
		/// <summary>
		/// Off by default, so the widget keeps its prefab scale unless scaling is enabled.
		/// </summary>
		public bool DoDistanceScaling = false;

		[Header("Distance")]
		public float MinDistance = 10.0f;
		public float MaxDistance = 50.0f;

		[Header("Scale")]
		[Tooltip("The scale to use when the POI is at its minimum distance from the camera")]
		public float MinDistanceScale = 1.0f;
		[Tooltip("The scale to use when the POI is at its maximum distance from the camera")]
		public float MaxDistanceScale = 0.3f;
	};

	[System.Serializable]
	public class DistanceAlphaData
	{
		/// <summary>
		/// Off by default, so the widget's CanvasGroup alpha is left untouched unless fading is
		/// enabled.
		/// </summary>
		public bool DoDistanceAlpha = false;

		[Header("Distance")]
		public float MinDistance = 10.0f;
		public float MaxDistance = 50.0f;

		[Header("Scale")]
		[Tooltip("The scale to use when the POI is at its minimum distance from the camera")]
		[Range(0.0f, 1.0f)]
		public float MinDistanceAlpha = 1.0f;
		[Tooltip("The scale to use when the POI is at its maximum distance from the camera")]
		[Range(0.0f, 1.0f)]
		public float MaxDistanceAlpha = 0.3f;
	};

	public CanvasGroup CanvasGroup;
	public Image Icon;
	public Text Label;

	public Graphic[] ColorableElements = new Graphic[0];

	public DistanceScaleData DistanceScaling = new DistanceScaleData();
	public DistanceAlphaData DistanceAlpha = new DistanceAlphaData();

	void Awake()
	{
		// Ensures a CanvasGroup exists, because the distance fade in POITarget writes its alpha
		// without a null check.
		if (null == CanvasGroup)
		{
			CanvasGroup = gameObject.AddComponent<CanvasGroup>();
		}
	}
}

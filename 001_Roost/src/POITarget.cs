/*
 * Attaches a screen marker to a world object. While Show is true and a local player exists, it
 * creates a POI widget under the UI manager's POI parent. Each frame it then projects the target
 * into canvas coordinates and applies the widget's distance scaling and fading. Turning Show off,
 * disabling the component or destroying it removes the widget, and so does the entity's death when
 * removal on death is set. The widget is recreated on a later frame if Show is true again.
 */
using UnityEngine;
using UnityEngine.UI;

public class POITarget : MonoBehaviour
{
	[SerializeField]
	private Transform m_targetTransform = null;
	[SerializeField]
	private bool m_showPOI = false;
	[SerializeField]
	private POI m_poiPrefab = null;
	/// <summary>
	/// Applied to the widget's label once, when the widget is created. A later change shows only
	/// after the widget is recreated.
	/// </summary>
	[SerializeField]
	private string m_label = string.Empty;
	/// <summary>
	/// Applied to every graphic in ColorableElements once, at creation.
	/// </summary>
	[SerializeField]
	private Color m_color = Color.white;
	[SerializeField]
	private bool m_removeOnDeath = true;

	private POI m_poi;
	private RectTransform m_poiRectTransform;

	private Camera m_camera;
	private Canvas m_canvas;
	private RectTransform m_canvasRectTransform;
	private BaseEntity m_baseEntity;

	public bool Show
	{
		get { return m_showPOI; }
		set { m_showPOI = value; }
	}

	private void Awake()
	{
		Roost.Debug.Assert(null != m_targetTransform);
		// The camera and canvas are cached once, so their singletons must already exist when this
		// component awakes.
		m_camera = RWBYCamera.Instance.Camera;
		Roost.Debug.Assert(null != m_camera);
		m_canvas = UIManager.Instance.GetCanvas();
		Roost.Debug.Assert(null != m_canvas);
		m_canvasRectTransform = m_canvas.GetComponent<RectTransform>();
		Roost.Debug.Assert(null != m_canvasRectTransform);

		m_baseEntity = GetComponent<BaseEntity>();
		if (null != m_baseEntity)
		{
			// Subscribes only when this object also carries a BaseEntity; otherwise deaths do not
			// affect the marker.
			m_baseEntity.event_OnKilled += OnTargetKilled;
		}
	}

	private void Update()
	{
		// Creation waits for a local player, so a marker enabled earlier appears on the first
		// frame after one exists.
		if (m_showPOI && null == m_poi && null != GameManager.Instance.LocalPlayer)
		{
			POI prefab = m_poiPrefab;
			if (null == prefab)
			{
				// Falls back to the UI manager's shared POI prefab when this target has none set.
				prefab = UIManager.Instance.PanelPrefabs.POI;
			}

			m_poi = UIManager.Instance.CreateWidget(prefab, UIManager.Instance.GetPOITransform());
			Roost.Debug.Assert(null != m_poi);

			if (null != m_poi.Label)
			{
				m_poi.Label.text = m_label;
			}
				
			foreach (Graphic graphic in m_poi.ColorableElements)
			{
				graphic.color = m_color;
			}

			m_poiRectTransform = m_poi.GetComponent<RectTransform>();
			Roost.Debug.Assert(null != m_poiRectTransform);
		}

		// Handles Show being cleared directly or by OnTargetKilled.
		if (!m_showPOI && null != m_poi)
		{
			RemovePOI();
		}

		if (null != m_poi)
		{
			Roost.Debug.Assert(null != m_poiRectTransform);

			//Is the POI in view?
			Vector3 viewportPosition = m_camera.WorldToViewportPoint(m_targetTransform.position);
			// z is the depth along the camera's forward axis. A negative z means the target is
			// behind the camera, so the widget is hidden.
			m_poi.gameObject.SetActive(viewportPosition.z >= 0.0f);

			//Set the POI position
			Vector2 pos = new Vector2(viewportPosition.x * m_canvasRectTransform.sizeDelta.x - (m_canvasRectTransform.sizeDelta.x * 0.5f), viewportPosition.y * m_canvasRectTransform.sizeDelta.y - (m_canvasRectTransform.sizeDelta.y * 0.5f));
			m_poiRectTransform.anchoredPosition = pos;

			// Distance is measured from the camera, not from the player.
			float dist = Vector3.Distance(m_camera.transform.position, m_targetTransform.position);

			//Should the POI scale with distance?
			if (m_poi.DistanceScaling.DoDistanceScaling)
			{
				// For example, if MapToRange01 yields 0.5, scale is Lerp(1.0, 0.3, 0.5) = 0.65
				// with the default settings. Mathf.Lerp clamps t to 0..1.
				float percentage = Roost.Util.MapToRange01(dist, m_poi.DistanceScaling.MinDistance, m_poi.DistanceScaling.MaxDistance);
				m_poi.transform.localScale = Vector3.one * Mathf.Lerp(m_poi.DistanceScaling.MinDistanceScale, m_poi.DistanceScaling.MaxDistanceScale, percentage);
			}

			//Should the POI fade with distance?
			if (m_poi.DistanceAlpha.DoDistanceAlpha)
			{
				float percentage = Roost.Util.MapToRange01(dist, m_poi.DistanceAlpha.MinDistance, m_poi.DistanceAlpha.MaxDistance);
				// Fades through the CanvasGroup that POI.Awake guarantees, and that alpha applies
				// to every child graphic.
				m_poi.CanvasGroup.alpha = Mathf.Lerp(m_poi.DistanceAlpha.MinDistanceAlpha, m_poi.DistanceAlpha.MaxDistanceAlpha, percentage);
			}
		}
	}

	private void OnTargetKilled(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
	{
		if (m_removeOnDeath)
		{
			// This only clears the flag; the next Update destroys the widget.
			m_showPOI = false;
		}
	}

	private void OnDisable()
	{
		// The widget is destroyed while the component is disabled. Update recreates it after
		// re-enabling if Show is still true.
		RemovePOI();
	}

	private void OnDestroy()
	{
		RemovePOI();
	}

	private void RemovePOI()
	{
		if (null != m_poi)
		{
			MonoBehaviour.Destroy(m_poi.gameObject);
			m_poi = null;
		}
	}
}

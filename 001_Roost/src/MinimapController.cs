/*
 * Keeps one minimap blip widget per active blip target and repositions each one every Update
 * relative to the local player and the camera. Update first creates blips for targets not yet
 * tracked, then walks a copy of the keys to destroy blips whose target went inactive and to place
 * the rest. Positions come from camera local space scaled by Scale over Width. Always-visible
 * targets that fall outside half the width are moved onto the border ring. CleanUp destroys the
 * tracked blip objects; blips not cleaned up stay in the scene, since they are scene objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class MinimapController
{
	private readonly Minimap m_minimap;
	/// <summary>
	/// Keyed by widget, so checking whether a target already has a blip uses ContainsValue, a
	/// linear scan for each target on each frame.
	/// </summary>
	private Dictionary<MinimapBlip, MinimapBlipTarget> m_blips = new Dictionary<MinimapBlip, MinimapBlipTarget>();

	public MinimapController(Minimap minimap)
	{
		m_minimap = minimap;

		Roost.Debug.Assert(null != m_minimap.Center);
		Roost.Debug.Assert(null != m_minimap.Border);
		Roost.Debug.Assert(null != m_minimap.Mask);
	}

	public void Update()
	{
		// TransformToMinimapSpace reads the local player's position, so no blip is created or
		// moved until a local player exists.
		if (null == GameManager.Instance.LocalPlayer)
		{
			return;
		}

		foreach (MinimapBlipTarget target in MinimapBlipTarget.ActiveBlipTargets)
		{
			Roost.Debug.Assert(null != target);

			if (!m_blips.ContainsValue(target))
			{
				Roost.Debug.Assert(null != target.BlipPrefab);
				MinimapBlip blip = UIManager.Instance.CreateWidget(target.BlipPrefab, m_minimap.Center);
				Roost.Debug.Assert(null != blip);

				m_blips[blip] = target;
			}
		}

		// The keys are copied because entries are removed inside the loop, and removing from a
		// Dictionary while enumerating its Keys would throw.
		List<MinimapBlip> blipKeys = new List<MinimapBlip>(m_blips.Keys);
		foreach (MinimapBlip blip in blipKeys)
		{
			Roost.Debug.Assert(null != blip);
			MinimapBlipTarget target = m_blips[blip];

			// The null comparison uses Unity's overloaded equality, so a destroyed target also
			// counts as missing and its blip is removed.
			if (null == target || !MinimapBlipTarget.IsBlipTargetActive(target))
			{
				m_blips.Remove(blip);
				MonoBehaviour.Destroy(blip.gameObject);
			}
			else
			{
				Roost.Debug.Assert(null != target);
				Roost.Debug.Assert(null != blip);
				UpdateBlip(target, blip);
			}
		}
	}

	private void UpdateBlip(MinimapBlipTarget target, MinimapBlip blip)
	{
		Roost.Debug.Assert(null != target);
		Roost.Debug.Assert(null != blip);

		if (target.ShowOrientation)
		{
			float targetY = target.transform.eulerAngles.y;
			float playerCamY = GameManager.Instance.PlayerCamera.transform.eulerAngles.y;

			Vector3 rot = blip.transform.eulerAngles;
			// The blip's z rotation is the camera yaw minus the target yaw. For example, a camera
			// at 90 degrees and a target at 30 degrees give 60 degrees.
			rot.z = playerCamY - targetY;
			blip.transform.eulerAngles = rot;
		}

		Vector3 position = TransformToMinimapSpace(target.transform.position);
		// Always-visible targets beyond the minimap radius are clamped to the ring. The direction
		// is kept and the length becomes half of the border width minus its thickness; for
		// example, a border 200 wide and 10 thick gives 95.
		if (target.AlwaysVisible && position.magnitude >= m_minimap.Width * 0.5f)
		{
			// worldPositionStays keeps the world transform across the reparent, though
			// localPosition is overwritten a few lines later.
			blip.transform.SetParent(m_minimap.Border, true);
			position = position.normalized * (m_minimap.Border.GetComponent<RectTransform>().sizeDelta.x - m_minimap.BorderThickness) * 0.5f;
		}
		else
		{
			blip.transform.SetParent(m_minimap.Center, true);
		}

		blip.transform.localPosition = position;
	}

	private Vector3 TransformToMinimapSpace(Vector3 worldPosition)
	{
		// Both points are expressed in camera local space and subtracted, so the player sits at
		// the origin and the map turns with the camera. The x offset becomes map x and the z
		// offset becomes map y, each multiplied by Scale divided by Width.
		Vector3 targetPos = GameManager.Instance.PlayerCamera.transform.InverseTransformPoint(worldPosition);
		Vector3 playerCamPos = GameManager.Instance.PlayerCamera.transform.InverseTransformPoint(GameManager.Instance.LocalPlayer.transform.position);

		Vector2 mmPos = new Vector2(targetPos.x - playerCamPos.x, targetPos.z - playerCamPos.z);
		mmPos.x *= m_minimap.Scale / m_minimap.Width;
		mmPos.y *= m_minimap.Scale / m_minimap.Width;

		return mmPos;
	}

	public void CleanUp()
	{
		// Enumerating Keys directly works here because the dictionary is cleared only after the
		// loop ends.
		foreach (MinimapBlip blip in m_blips.Keys)
		{
			Roost.Debug.Assert(null != blip);
			MonoBehaviour.Destroy(blip.gameObject);
		}

		m_blips.Clear();
	}
}

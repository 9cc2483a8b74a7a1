using System.Collections;
using Roost;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Places the short-lived visual effects: each is a prefab instance whose particle systems are
/// played and which is destroyed after the effect lifetime.
/// </summary>
public class FXManager : Singleton_MonoBehaviour<FXManager>
{
    [SerializeField] private Transform m_dashDust;
    [SerializeField] private Transform m_landDust;
    [SerializeField] private Transform m_smashDust;
    [SerializeField] private Transform m_useAbility;
    [SerializeField] private Transform m_wave;
    [SerializeField] private Transform m_landEffect;
    /// <summary>
    /// The burst CreateEffect places (Grimm deaths).
    /// </summary>
    [SerializeField] private Transform m_effect;
    [SerializeField] private float m_effectLifetimeSeconds = 2f;

    [Header("Combat text")]
    [SerializeField] private Text m_combatText;
    [SerializeField] private float m_combatTextSeconds = 1f;
    [SerializeField] private float m_combatTextRiseSpeed = 1f;

    private void Awake()
    {
        InitializeSingletonInstance(this);
    }

    /// <summary>
    /// The text rises from the position while its color goes from startColor to endColor.
    /// </summary>
    public void CombatText(Vector3 position, string text, Color startColor, Color endColor)
    {
        Text combatText = Util.InstantiatePrefab(m_combatText, position, Quaternion.identity, WorldUI.Instance.EnemyBarTransform);
        combatText.text = text;
        combatText.color = startColor;
        StartCoroutine(AnimateCombatText(combatText, startColor, endColor));
        Destroy(combatText.gameObject, m_combatTextSeconds);
    }

    /// <summary>
    /// The general effect at the given scale, played after delaySeconds.
    /// </summary>
    public Transform CreateEffect(Vector3 position, Quaternion rotation, float scale, float delaySeconds)
    {
        return Spawn(m_effect, position, rotation, scale, delaySeconds);
    }

    public void CreateLandEffect(Vector3 position, float scale, float delaySeconds, Quaternion rotation)
    {
        Spawn(m_landEffect, position, rotation, scale, delaySeconds);
    }

    public void DashDust(Transform origin, float scale = 1f)
    {
        Spawn(m_dashDust, origin.position, origin.rotation, scale, 0f);
    }

    /// <summary>
    /// Dash dust thrown the other way, for dashes backwards.
    /// </summary>
    public void InverseDashDust(Transform origin, float scale = 1f)
    {
        Spawn(m_dashDust, origin.position, origin.rotation * Quaternion.Euler(0f, 180f, 0f), scale, 0f);
    }

    public void LandDust(Transform origin)
    {
        Spawn(m_landDust, origin.position, origin.rotation, 1f, 0f);
    }

    public void SmashDust(Transform origin)
    {
        Spawn(m_smashDust, origin.position, origin.rotation, 1f, 0f);
    }

    /// <summary>
    /// Any effect prefab, at its own scale.
    /// </summary>
    public Transform SpawnEffect(Transform prefab, Vector3 position, Quaternion rotation)
    {
        return Spawn(prefab, position, rotation, 1f, 0f);
    }

    /// <summary>
    /// The ability aura follows the character: it is parented to root.
    /// </summary>
    public void UseAbility(Transform root)
    {
        Spawn(m_useAbility, root.position, root.rotation, 1f, 0f).SetParent(root, true);
    }

    public void Wave(Vector3 position, float scale)
    {
        Spawn(m_wave, position, Quaternion.identity, scale, 0f);
    }

    private Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation, float scale, float delaySeconds)
    {
        Transform effect = Util.InstantiatePrefab(prefab, position, rotation);
        effect.localScale = prefab.localScale * scale;
        if (delaySeconds > 0f)
        {
            effect.gameObject.SetActive(false);
            StartCoroutine(PlayAfter(effect, delaySeconds));
        }
        else
        {
            Play(effect);
        }
        Destroy(effect.gameObject, delaySeconds + m_effectLifetimeSeconds);
        return effect;
    }

    private IEnumerator PlayAfter(Transform effect, float delaySeconds)
    {
        yield return new WaitForSeconds(delaySeconds);
        if (effect != null)
        {
            effect.gameObject.SetActive(true);
            Play(effect);
        }
    }

    private static void Play(Transform effect)
    {
        foreach (ParticleSystem particleSystem in effect.GetComponentsInChildren<ParticleSystem>())
        {
            particleSystem.Play();
        }
    }

    private IEnumerator AnimateCombatText(Text combatText, Color startColor, Color endColor)
    {
        Timer timer = new Timer(m_combatTextSeconds);
        while (combatText != null && !timer.HasElapsed)
        {
            combatText.color = Color.Lerp(startColor, endColor, timer.Progress01);
            combatText.transform.position += Vector3.up * (m_combatTextRiseSpeed * Time.deltaTime);
            yield return null;
        }
    }
}

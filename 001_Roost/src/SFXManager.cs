using Roost;
using UnityEngine;

/// <summary>
/// Plays one-shot sounds at a place: each is an instance of the sound prefab (an AudioSource),
/// destroyed once played.
/// </summary>
public class SFXManager : Singleton_MonoBehaviour<SFXManager>
{
    /// <summary>
    /// Carries the output mixer group; its own clip is the sound PlaySound plays.
    /// </summary>
    [SerializeField] private AudioSource m_soundPrefab;

    private void Awake()
    {
        InitializeSingletonInstance(this);
    }

    /// <summary>
    /// Plays the clip at the position; the sound's GameObject is returned so it can be parented or
    /// cut short.
    /// </summary>
    public GameObject CreateSound(Vector3 position, AudioClip clip, float volume)
    {
        return Play(position, clip, volume, 0f, 0f);
    }

    /// <summary>
    /// Plays the prefab's own clip for durationSeconds (0: the whole clip) after delaySeconds.
    /// </summary>
    public void PlaySound(Vector3 position, float volume, float durationSeconds, float delaySeconds = 0f)
    {
        Play(position, m_soundPrefab.clip, volume, durationSeconds, delaySeconds);
    }

    private GameObject Play(Vector3 position, AudioClip clip, float volume, float durationSeconds, float delaySeconds)
    {
        AudioSource source = Util.InstantiatePrefab(m_soundPrefab, position, Quaternion.identity);
        source.clip = clip;
        source.volume = volume;
        source.PlayDelayed(delaySeconds);
        float clipSeconds = clip != null ? clip.length : 0f;
        Destroy(source.gameObject, delaySeconds + (durationSeconds > 0f ? durationSeconds : clipSeconds));
        return source.gameObject;
    }
}

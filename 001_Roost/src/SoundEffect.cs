/*
 * Asset describing a sound: clip, looping, volume, delay, message text and mixer group.
 */
using Roost;
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu(menuName = "Audio/Sound Effect")]
public class SoundEffect : DatabaseScriptableObject
{
    public const float DefaultLengthSeconds = 6.0f;

    public AudioClip Clip;

    public bool Looping = false;

    public float Volume = 1.0f;

    public float DelaySeconds = 0.0f;

	public string Message = string.Empty;

	public AudioMixerGroup MixerGroup;

	/// <summary>
	/// Falls back to 6 seconds when no clip is assigned.
	/// </summary>
	public float LengthSeconds { get {return Clip != null ? Clip.length : DefaultLengthSeconds; } }
}

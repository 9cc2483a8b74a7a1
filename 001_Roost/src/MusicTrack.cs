/*
 * Asset describing one music track: intro and main clips, volume, looping and crossfade flags.
 */
using Roost;
using UnityEngine;

[CreateAssetMenu]
public class MusicTrack : DatabaseScriptableObject
{
    public AudioClip IntroClip;

    public AudioClip MainClip;

    public float Volume = 1.0f;

    public bool Looping = true;

    public bool Crossfade = true;
}

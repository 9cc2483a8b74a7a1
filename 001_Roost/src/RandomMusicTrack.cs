/*
 * Asset holding a plain list of music tracks, with no selection logic here.
 */
using Roost;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu()]
public class RandomMusicTrack : ScriptableObject
{
	public List<MusicTrack> MusicEntries = new List<MusicTrack>();
}

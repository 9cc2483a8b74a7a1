/*
 * Sound effect that also carries a thumbnail and an optional display-time override.
 */
using UnityEngine;

[CreateAssetMenu]
public class CharacterMessageDefinition : SoundEffect
{
    public Sprite Thumbnail;

    [Tooltip("Leave this as 0 to default to the audio clip time.")]
	public float OverrideDisplayTimeSeconds = 0.0f;
}

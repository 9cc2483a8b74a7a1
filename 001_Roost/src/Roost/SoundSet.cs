/*
 * Asset grouping a character's death, hit and light or heavy grunt clips, created from Unity's
 * asset menu.
 */
using UnityEngine;

namespace Roost
{
    [CreateAssetMenu]
    public class SoundSet : ScriptableObject
    {
        public AudioClip DeathSound;

        public AudioClip[] HitSounds = new AudioClip[0];

        public AudioClip[] GruntSoundsLight = new AudioClip[0];

        public AudioClip[] GruntSoundsHeavy = new AudioClip[0];
    }
}

using UnityEngine;

/// <summary>
/// Put on a terrain object: the footstep effect and sound of characters walking on it.
/// </summary>
public class TerrainFX : MonoBehaviour
{
    public GameObject stepFX;
    public AudioClip stepSound;
}

/*
 * Exposes one Image reference for a character message widget.
 */
using UnityEngine.UI;
using UnityEngine;


public class CharacterMessage : MonoBehaviour
{
    public Image Image;
}

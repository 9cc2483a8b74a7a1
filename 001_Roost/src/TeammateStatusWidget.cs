/*
 * Holds a teammate's health bar and portrait references for other code to fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeammateStatusWidget : MonoBehaviour
{
    public Bar HealthBar;
    public Image CharacterPortrait;
}

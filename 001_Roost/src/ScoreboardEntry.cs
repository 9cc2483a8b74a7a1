/*
 * Holds the UI references one scoreboard row fills: highlight, portrait, name and stats.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreboardEntry : MonoBehaviour
{
    public GameObject Highlight;
    public Image CharacterPortrait;
    public Text PlayerName;
    public Text Score;
    public Text Kills;
    public Text Deaths;
}

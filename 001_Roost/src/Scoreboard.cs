/*
 * Holds a background object and a scoreboard entry array, which starts empty rather than null. It
 * adds no behavior to Panel.
 */
using UnityEngine;

public class Scoreboard : Panel 
{
	public GameObject Background;
	public ScoreboardEntry[] Entries = new ScoreboardEntry[0];
}

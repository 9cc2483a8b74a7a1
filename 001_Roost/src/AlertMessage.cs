/*
 * Editor-created asset holding one alert's message text and an associated sound effect.
 */
using Roost;
using UnityEngine;

[CreateAssetMenu]
public class AlertMessage : DatabaseScriptableObject
{
	public string Message;

    public SoundEffect SoundEffect;
}

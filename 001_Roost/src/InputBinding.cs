/*
 * Asset holding one binding's sprite for keyboard and mouse and each listed gamepad type.
 */
using Roost;
using UnityEngine;

[CreateAssetMenu]
public class InputBinding : DatabaseScriptableObject
{
	public Sprite KeyboardAndMouse;

	// Gamepads
	public Sprite Gamepad_XBox360;

	public Sprite Gamepad_XBoxOne;

	public Sprite Gamepad_Playstation3;

	public Sprite Gamepad_Playstation4;

	public Sprite Gamepad_Generic;
}

/*
 * References for a loading screen's texts, spinner, backgrounds and logo; no behavior beyond
 * Panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : Panel
{
	public Text Title;
	public Text Tip;
	public GameObject Spinner;
	public Image ImageBackground;
	public Transform BlackBackground;
	public Transform Logo;
}

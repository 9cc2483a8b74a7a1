/*
 * Panel holding editor references for a prompt's title, description, yes and no buttons with
 * labels, spinner and spacer.
 */
using UnityEngine;
using UnityEngine.UI;

public class YesNoPrompt : Panel
{
    public Text Title;
    public Text Description;
    public ShellUIButton YesButton;
    public Text YesButtonText;
    public ShellUIButton NoButton;
    public Text NoButtonText;

    public GameObject Spinner;
    public GameObject Spacer;
}

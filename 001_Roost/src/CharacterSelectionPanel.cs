/*
 * Holds inspector-assigned references for a character selection list: each item pairs a button
 * with its text label and asserts both at Start, and the panel keeps the item array.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectionItem : MonoBehaviour
{
	public ShellUIButton Button;
	public Text Label;

	void Start()
	{
		Roost.Debug.Assert(null != Button);
		Roost.Debug.Assert(null != Label);
	}
}

public class CharacterSelectionPanel : Panel
{
	public CharacterSelectionItem[] SelectionItems = new CharacterSelectionItem[0];
}

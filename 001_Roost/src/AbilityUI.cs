/*
 * Holds references to one ability's button image, title and cost pips.
 */
using UnityEngine;
using UnityEngine.UI;


public class AbilityUI : MonoBehaviour
{
    public Image ButtonImage;
    public Text Title;
    public PipBar CostPips;
}

/*
 * References for a skill progression overlay. It has a header, a skill info block, a challenge
 * info block and a set of columns. Each column has a title, border bars, node anchors and a
 * footer.
 */
using UnityEngine;
using UnityEngine.UI;

public class MicroprogressionColumn : MonoBehaviour
{
	public Text Title;
	public GameObject TitleBar;
	/// <summary>
	/// Two slots by default; the inspector can resize the array.
	/// </summary>
	public GameObject[] BorderBars = new GameObject[2];
	public Transform[] NodeTransforms = new Transform[0];
	public RectTransform FooterTransform;
}

public class MicroprogressionOverlay : Panel
{
	[Header("Header")]
	public Text CharacterNameLabel;
	public Text CharacterLevelLabel;
	public Text SkillPointLabel;

	[Header("Skill Info")]
	public RectTransform SkillInfo;
	public Text SkillNameLabel;
	public Text SkillCostLabel;
	public Text SkillDescriptionLabel;
	public GameObject AcquireSkill;

	[Header("Challenge Info")]
	public RectTransform ChallengeInfoWidgets;
	public Text ChallengeTitle;
	public Text ChallengeDescription;
	public Text ChallengeProgress;

	public MicroprogressionColumn[] Columns = new MicroprogressionColumn[0];
}

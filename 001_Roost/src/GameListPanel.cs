/*
 * Holds serialized references for a friends game list screen, plus an entry widget that forwards a
 * button click along with the user data it was initialized with.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendGameEntry : MonoBehaviour
{
	public ShellUIButton ShellUIButton;
	public Text PlayerName;
	public Text PlayerCount;
	public Text Status;

	public void Initialize(OnlineUserData data, System.Action<OnlineUserData> onClick)
	{
		// The closure captures data, so the handler receives this entry's user data. Each call
		// adds one more listener to the button.
		ShellUIButton.onClick.AddListener(() =>
			{
				onClick(data);
			});
	}
}

public class GameListPanel : Panel
{
	[Header("Used to instantiate items at runtime")]
	public FriendGameEntry GameEntryPrefab;

	[Header("Contains the actual game entries")]
	public RectTransform GameEntryContainer;

	[Header("Used for the empty game list state")]
	public GameObject EmptyListPanel;

	[Header("Buttons")]
	public ShellUIButton RefreshButton;
	public ShellUIButton CreateLobbyButton;
	public ShellUIButton BackButton;
}

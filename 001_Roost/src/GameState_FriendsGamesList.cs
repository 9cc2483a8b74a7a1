/*
 * Shows the list of friends who are in online games, one entry per friend, with buttons to create
 * a lobby, refresh or go back. The panel is built in InitializeUI, then Initialize starts a quick
 * refresh that reads the friend data already held by ApplicationManager. The refresh button starts
 * a full refresh, which asks for new friend data, hides the panel behind a modal prompt with a
 * spinner for up to three seconds or until cancel is pressed, and then rebuilds the list.
 * CloseYesNoPrompt removes that prompt and shows the panel again, and it also runs when the state
 * ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Roost;
using Debug = Roost.Debug;

using System.Collections;
using System.Collections.Generic;




public class GameState_FriendsGamesList : GameState_OfflineShellUI
{
	/// <summary>
	/// All three callbacks are expected to be non-null; only asserts check this.
	/// </summary>
	public GameState_FriendsGamesList(System.Action<OnlineUserData> onSelectItem, UnityAction onCreateLobby, UnityAction onBack)
	{
		m_onSelectItem = onSelectItem;
		m_onCreateLobby = onCreateLobby;
		m_onBack = onBack;

		Debug.Assert(m_onSelectItem != null);
		Debug.Assert(m_onCreateLobby != null);
		Debug.Assert(m_onBack != null);
	}

	public override void Initialize(GameState previousGameState)
	{
		base.Initialize(previousGameState);

		// The panel is set by InitializeUI, so this assert expects base.Initialize to have built
		// the UI already.
		Debug.Assert(m_gameListPanel != null);

		bool fullRefresh = false;
		// The coroutine runs on the panel's component, so destroying the panel also stops the
		// refresh.
		m_gameListPanel.StartCoroutine(RefreshFriendsGamesListPanel_Coroutine(fullRefresh));
	}

    override protected Panel InitializeUI()
    {
		//  allocate panel and create initial ui components
		m_gameListPanel = UIManager.Instance.CreatePanel<GameListPanel>(UIManager.Instance.PanelPrefabs.GameListScreen);
		Debug.Assert(null != m_gameListPanel);

		m_gameListPanel.CreateLobbyButton.onClick.AddListener(m_onCreateLobby);
		m_gameListPanel.RefreshButton.onClick.AddListener(() =>
		{
			bool useFullRefresh = true;
			m_gameListPanel.StartCoroutine(RefreshFriendsGamesListPanel_Coroutine(useFullRefresh));
		});

		// Clear list
		m_gameListPanel.EmptyListPanel.gameObject.SetActive(false);
		m_gameListPanel.GameEntryContainer.gameObject.SetActive(false);

		// Create return button
		m_gameListPanel.BackButton.onClick.AddListener(m_onBack);

		return m_gameListPanel;
    }

	#region IGameStateInterface
	public override void OnEndState(GameState nextGameState)
	{
		CloseYesNoPrompt();

		base.OnEndState(nextGameState);
	}

	public override bool RequireConnectedAndReady()
	{
		return true;
	}

	#endregion

	/// <summary>
	/// A quick refresh (false) only rebuilds the list from current data, while a full refresh
	/// (true) first requests new data and waits for it.
	/// </summary>
	private IEnumerator RefreshFriendsGamesListPanel_Coroutine(bool doFullRefresh)
	{
		if (doFullRefresh)
		{
			ApplicationManager.Instance.ForceRefreshFriendList();

			// Close the prompt if it still exists (players can rapid fire the refresh button)
			CloseYesNoPrompt();

			// Any earlier prompt was closed just before this, so repeated presses keep only one
			// prompt open.
			m_yesNoPrompt = UIManager.Instance.CreateWidget<YesNoPrompt>(UIManager.Instance.PanelPrefabs.YesNoPrompt, UIManager.Instance.ModalOverlayTransform);
			Debug.Assert(m_yesNoPrompt != null);

			// Hide the GameList stuff
			m_gameListPanel.Hide();
			// While we refresh show a spinner
			m_yesNoPrompt.Title.text = "REFRESHING...";
			m_yesNoPrompt.Description.text = string.Empty;
			m_yesNoPrompt.Spinner.SetActive(true);

			bool cancel = false;
			m_yesNoPrompt.NoButtonText.text = "CANCEL";
			m_yesNoPrompt.NoButton.Select();
			m_yesNoPrompt.NoButton.onClick.AddListener(() =>
			{
				cancel = true;
			});
			// Don't show the ... button
			m_yesNoPrompt.Spacer.SetActive(true);
			// The Yes button is hidden so that only Cancel remains, with the spacer filling its
			// place.
			m_yesNoPrompt.YesButton.gameObject.SetActive(false);

            // There is no completion signal, so a fixed three-second wait stands in for the
            // request; for example, pressing Cancel after one second ends the wait at the next
            // frame check.
            Timer refreshTimer = new Timer(3.0f);
            while (!refreshTimer.HasElapsed && !cancel)
			{
				yield return new WaitForEndOfFrame();
			}

			// Refresh finished, clean up
			CloseYesNoPrompt();
		}

		// A null or empty result shows the empty-list message instead of entries.
		m_friendsInGames = ApplicationManager.Instance.GetFriendsInGames();

		// Create one row per found friend
		if (null != m_friendsInGames && m_friendsInGames.Count > 0)
		{
			FriendGameEntry firstItem = null;

			if (!m_gameListPanel.GameEntryContainer.gameObject.activeSelf)
			{
				m_gameListPanel.GameEntryContainer.gameObject.SetActive(true);
			}
			if (m_gameListPanel.EmptyListPanel.gameObject.activeSelf)
			{
				m_gameListPanel.EmptyListPanel.gameObject.SetActive(false);
			}

			// Destroy old list items for repopulation
			foreach (Transform childItem in m_gameListPanel.GameEntryContainer.gameObject.transform)
			{
				// Destroy takes effect at the end of the frame, which is fine here because the
				// loop does not depend on the child count.
				GameObject.Destroy(childItem.gameObject);
			}

			// Create a new friend list
			for (int i = 0; i < m_friendsInGames.Count; i++)
			{
				// Each entry receives its friend data and the selection callback, and its texts
				// are then set from that friend.
				var friendEntry = UIManager.Instance.CreateWidget<FriendGameEntry>(m_gameListPanel.GameEntryPrefab, m_gameListPanel.GameEntryContainer);
				Debug.Assert(null != friendEntry);

				if (null == firstItem)
				{
					firstItem = friendEntry;
				}

				friendEntry.Initialize(m_friendsInGames[i], m_onSelectItem);
				friendEntry.PlayerName.text = m_friendsInGames[i].DisplayName;
				friendEntry.Status.text = m_friendsInGames[i].RoomStatus;
				friendEntry.PlayerCount.text = m_friendsInGames[i].RoomPlayers;
			}
		}
		// There is not a vaild friends list, show a message
		else
		{
			// Clear list
			if (m_gameListPanel.GameEntryContainer.gameObject.activeSelf)
			{
				// Each child is detached before it is destroyed because Destroy is deferred;
				// without that, childCount would not drop and this loop would never end.
				while (m_gameListPanel.GameEntryContainer.childCount > 0)
				{
					Transform childTransform = m_gameListPanel.GameEntryContainer.GetChild(0);
					childTransform.transform.SetParent(null);
					GameObject.Destroy(childTransform.gameObject);
				}

				m_gameListPanel.GameEntryContainer.gameObject.SetActive(false);
			}
			if (!m_gameListPanel.EmptyListPanel.gameObject.activeSelf)
			{
				m_gameListPanel.EmptyListPanel.gameObject.SetActive(true);
			}
        }
    }

    /// <summary>
    /// The panel is shown even when no prompt exists, so calling this at state end also makes the
    /// list visible again.
    /// </summary>
    private void CloseYesNoPrompt()
	{
		if (m_yesNoPrompt != null)
		{
			GameObject.Destroy(m_yesNoPrompt.gameObject);
			m_yesNoPrompt = null;
		}

		// Show the GameList stuff
		m_gameListPanel.Show();
    }

	GameListPanel m_gameListPanel;

	IList<OnlineUserData> m_friendsInGames;
	System.Action<OnlineUserData> m_onSelectItem;
	UnityAction m_onCreateLobby;
	UnityAction m_onBack;
	YesNoPrompt m_yesNoPrompt;
}

using ExitGames.Client.Photon;
using Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = Roost.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;

// Join called with no or partial room options, brings player into a random match.
public class GameState_JoinRandomMatch : GameState_Load
{
	public enum Pathway {
		Quick,		// Tries joinable matches in progress before matches in the lobby.
		JoinNew,	// Only tries matches still in the lobby.
	}

	private readonly Pathway m_pathway;
	private Action m_onJoinFailed;


	public GameState_JoinRandomMatch (Pathway pathway, Action onJoinFailed) {
		m_pathway = pathway;
		m_onJoinFailed = onJoinFailed;
	}

	
	// Return false to allow GameState_Load to determine when to reload the level based
	//	on the current and destination game levels.
	protected override bool AlwaysReloadLoadedScene { get { return false; } }

	
	protected override IEnumerator Load () {
		Debug.Assert (ConnectionManager.Instance.Connected);

		// Filters are tried in queue order; Quick tries both in-progress statuses before the
		// lobby, JoinNew only the lobby.
		Queue<Hashtable> roomProperties = GetRoomPropertyHashtableQueue ();

		while (roomProperties.Count > 0) {
			// Filter criteria for this attempt.
			Hashtable desiredRoomProperties = roomProperties.Dequeue ();

			bool successfullyJoinedMatch = false;
			bool joinRandomMatchFinished = false;

			// Pauses the message queue as soon as the room is joined, so no room messages are
			// handled before the loading state is ready for them.
			NetworkListener.ConnectionEvent onJoinedRoom = (message) => {
				ConnectionManager.Instance.IsRunningMessageQueue = false;
			};
			ConnectionManager.Instance.Listener.event_JoinedRoom += onJoinedRoom;

			// The callback may arrive on a later frame; the flags it sets are polled below.
			ConnectionManager.Instance.InitializeJoinRandomMatch (desiredRoomProperties,
					(success) => {
						successfullyJoinedMatch = success;
						joinRandomMatchFinished = true;
					});

			while (!joinRandomMatchFinished) {
				yield return new WaitForEndOfFrame ();
			}

			// Unsubscribe before leaving or retrying, so each attempt leaves exactly one handler
			// and none outlives this state.
			ConnectionManager.Instance.Listener.event_JoinedRoom -= onJoinedRoom;

			if (successfullyJoinedMatch) {
				// A match still gathering goes to the pre-game lobby, which needs the paused queue
				// running again; an in-progress match runs the full level load.
				if (ConnectionManager.Instance.InPreGameLobby) {
					ConnectionManager.Instance.IsRunningMessageQueue = true;
					ApplicationManager.Instance.EnterPreGameLobbyState ();
				} else {
					yield return m_coroutineKeeper.StartCoroutine (base.Load ());
				}
				// Stop after the first successful join so no later filter is tried.
				yield break;
			}
		}
		// Reached only when every filter in the queue failed to join.
		m_onJoinFailed ();
	}


	public override bool RequireConnectedAndReady () {
		// Joining a room requires being fully connected and ready.
		return true;
	}
		


	//--------------------------------------------------------------------------------------
	// private and protected methods

	Queue<Hashtable> GetRoomPropertyHashtableQueue () {
		Queue<Hashtable> roomProperties = new Queue<Hashtable> ();

		// Best-case joinable games are tried before worst-case ones, and both before the lobby.
		if (m_pathway == Pathway.Quick) {
			var hashTable = new Hashtable ();
			hashTable.Add ("game_status", ConnectionManager.GameStatus.InProgress_Joinable_BestCase.ToString ());
			roomProperties.Enqueue (hashTable);

			hashTable = new Hashtable ();
			hashTable.Add ("game_status", ConnectionManager.GameStatus.InProgress_Joinable_WorstCase.ToString ());
			roomProperties.Enqueue (hashTable);
		}

		var hashTablePending = new Hashtable ();
		hashTablePending.Add ("game_status", ConnectionManager.GameStatus.Lobby.ToString ());
		roomProperties.Enqueue (hashTablePending);

		return roomProperties;
	}
}

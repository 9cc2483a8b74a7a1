using ExitGames.Client.Photon;
using Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = Roost.Debug;

// Join called with a room name, brings player into that specific match.
public class GameState_JoinTargetMatch : GameState_Load
{
	private string m_roomName;
	private Action m_onJoinFailed;


	public GameState_JoinTargetMatch (string desiredRoom, Action onJoinFailed) {
		m_roomName = desiredRoom;
		m_onJoinFailed = onJoinFailed;
	}

	
	// Return false to allow GameState_Load to determine when to reload the level based
	//	on the current and destination game levels.
	protected override bool AlwaysReloadLoadedScene { get { return false; } }

	
	protected override IEnumerator Load () {
		Debug.Assert (ConnectionManager.Instance.Connected);
		Debug.Assert (!string.IsNullOrEmpty (m_roomName));
		Debug.Assert (m_onJoinFailed != null);

		bool successfullyJoinedMatch = false;
		bool joinTargetMatchFinished = false;

		// Pauses the message queue on join so room messages wait until loading has set things up.
		NetworkListener.ConnectionEvent onJoinedRoom = (message) => {
			ConnectionManager.Instance.IsRunningMessageQueue = false;
		};
		ConnectionManager.Instance.Listener.event_JoinedRoom += onJoinedRoom;
		
		// The version is passed with the room name so the join targets a room made by the same
		// version.
		ConnectionManager.Instance.InitializeJoinMatch (GlobalSettings.Version, m_roomName,
			(success) => {
				successfullyJoinedMatch = success;
				joinTargetMatchFinished = true;
			});

		while (!joinTargetMatchFinished) {
			yield return new WaitForEndOfFrame ();
		}

		// Unsubscribe whatever the result, so the handler never outlives this attempt.
		ConnectionManager.Instance.Listener.event_JoinedRoom -= onJoinedRoom;

		if (successfullyJoinedMatch) {
			// A room still gathering goes to the pre-game lobby with the queue resumed; otherwise
			// the level load runs.
			if (ConnectionManager.Instance.InPreGameLobby) {
				ConnectionManager.Instance.IsRunningMessageQueue = true;
				
				ApplicationManager.Instance.EnterPreGameLobbyState ();
				
			} else {			
				yield return m_coroutineKeeper.StartCoroutine (base.Load ());
			}
		} else {
			// Called once, only when the join fails.
			m_onJoinFailed ();
		}
	}


	public override bool RequireConnectedAndReady () {
		// Joining a room requires being fully connected and ready.
		return true;
	}
		
}

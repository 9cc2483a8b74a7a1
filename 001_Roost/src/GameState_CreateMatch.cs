/*
 * Creates a networked room and then moves on to the lobby, to gameplay or to a normal level load,
 * depending on the options passed in. Load gives the room its privacy and initial level, asks the
 * connection manager to create the match, and polls each frame until a completion callback reports
 * the result. On failure the failure callback runs instead of any transition.
 */
using System;
using System.Collections;
using Roost;
using Debug = Roost.Debug;
using UnityEngine;



public class GameState_CreateMatch : GameState_Load
{
	public GameState_CreateMatch(bool useLobby, ConnectionManager.RoomPrivacy privacy, Action onCreateFailed)
	{
		m_useLobby = useLobby;
		m_privacy = privacy;
		m_onCreateFailed = onCreateFailed;
	}

	protected override bool AlwaysReloadLoadedScene
	{
		get { return false; }
	}

	/// <summary>
	/// Requires an existing connection and a failure callback; both are only checked by asserts.
	/// </summary>
	protected override IEnumerator Load()
	{
		Debug.Assert(ConnectionManager.Instance.Connected);
        Debug.Assert(m_onCreateFailed != null);

        bool successfullyCreatedMatch = false;
        bool createMatchFinished = false;

        ConnectionManager.CustomRoomProperties initialRoomProperties = new ConnectionManager.CustomRoomProperties();
        initialRoomProperties.Privacy = m_privacy;
        initialRoomProperties.LevelDefinition = ApplicationManager.Instance.GetInitialLevelDefinition();

        // Pausing the message queue when the room is joined holds back incoming network messages
        // until this state has chosen where to go next.
        NetworkListener.ConnectionEvent onJoinedRoom = (string message) =>
        {
            ConnectionManager.Instance.IsRunningMessageQueue = false;
        };
        ConnectionManager.Instance.Listener.event_JoinedRoom += onJoinedRoom;

        // The completion callback only sets the two locals that the loop below polls, so this
        // coroutine sees the result at the end of a frame.
        ConnectionManager.Instance.InitializeCreateMatch(initialRoomProperties, (bool success) =>
        {
            successfullyCreatedMatch = success;
            createMatchFinished = true;
        });

        // Wait for matchmaking to connect, and create a room
        while(!createMatchFinished)
        {
            yield return new WaitForEndOfFrame();
        }

        // The handler is removed once creation ends, so later room joins no longer pause the
        // queue.
        ConnectionManager.Instance.Listener.event_JoinedRoom -= onJoinedRoom;

        if (successfullyCreatedMatch)
        {
            // Messages resume only on success, right before the next mode or the load starts.
            ConnectionManager.Instance.IsRunningMessageQueue = true;

            if (m_useLobby)
            {
                Debug.Log("Transitioning into LobbyMode from GameState_CreateMatch...");
                bool hostMigration = false;
                ApplicationManager.Instance.BeginLobbyMode(hostMigration);
            }
            else if (ConnectionManager.Instance.IsServer && GameManager.Instance.Mode == null)
            {
                // If no lobby is being used, insert the app mode for gameplay, 
                // game's initial startup:
                bool hostMigration = false;
                ApplicationManager.Instance.BeginGameMode(hostMigration);
            }
            else
            {
                Debug.Log("Proceeding to GameState_Load.Load() from GameState_CreateMatch.Load()...");
                // Reached when the lobby is not used and this client is not the server or a mode
                // is already running; the level is then loaded as a plain GameState_Load.
                yield return m_coroutineKeeper.StartCoroutine(base.Load());
            }
        }
        else
        {
            // On failure the caller's callback decides what to do; nothing else is torn down here.
            m_onCreateFailed();
        }
    }

    public override bool RequireConnectedAndReady()
    {
        return true;
    }

	private readonly bool m_useLobby;
	private readonly ConnectionManager.RoomPrivacy m_privacy;
	private Action m_onCreateFailed;
}

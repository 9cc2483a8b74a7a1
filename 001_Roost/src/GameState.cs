/*
 * Defines the shared lifecycle for game states and maps each state type to a numeric ID so that
 * the type of a state can be sent over the network. Initialize unlocks and shows the cursor and
 * creates a per-state coroutine keeper, and OnEndState releases that keeper, so the two calls must
 * come in that order. The message, sound, wave, level and award hooks do nothing here and only act
 * where a subclass overrides them. GameState_Null is a state whose Update does nothing.
 */
using System;
using UnityEngine;

abstract public class GameState
{
	public abstract void Update();
	
	/// <summary>
	/// Created in GameState_Initialize and released in OnEndState, so it is null until Initialize
	/// has run, and a subclass must start its coroutines between the two calls.
	/// </summary>
	protected Roost.CoroutineKeeper m_coroutineKeeper;

	protected GameState()
	{
	}
	
	virtual public bool AllowPlayerControl()
	{
		return false;
	}
	
	virtual public bool ForcePlayerWalking()
	{
		return GameManager.Instance.GameData.ForcePlayerWalking;
	}

	virtual public bool AllowEntityControl()
	{
		return false;
	}
	
	virtual public void Initialize(GameState previousGameState)
	{
		GameState_Initialize(previousGameState);
	}
	
	/// <summary>
	/// Subclasses that override Initialize call this, directly or through base.Initialize, so that
	/// the cursor reset and the coroutine keeper still happen.
	/// </summary>
	protected void GameState_Initialize(GameState previousGameState)
	{
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
		m_coroutineKeeper = Roost.CoroutineKeeper.Create();
	}

	virtual public void ShowTitleMessage(string title, string subtitle)
	{
	}

	virtual public void PlaySoundEffect(SoundEffect soundEffect)
	{
	}
	
	virtual public void ShowCharacterMessage(CharacterMessageDefinition charcterMessageDefinition, bool interrupt, bool optional)
	{
	}
	
	virtual public void ShowTopAlertMessage(AlertMessage alertMessage)
	{
	}
	
	virtual public void ShowBottomAlertMessage(AlertMessage alertMessage)
	{
	}
	
	virtual public void OnEndOfWave(int waveNumber, bool finalWave)
	{
	}
	
	virtual public void LevelUp(int numLevels)
	{
	}
	
	virtual public void ApplyAward(AwardDefinition awardDefinition, bool isPrimaryRecipient)
	{
	}
	
	virtual public void UnlockAchievement(Achievement achievement)
	{
	}

	/// <summary>
	/// Overrides that own widgets destroy them first and call this last, because it releases the
	/// keeper that any running coroutines depend on.
	/// </summary>
	virtual public void OnEndState(GameState nextGameState)
	{
		m_coroutineKeeper.Release();
	}

	/// <summary>
	/// Places the scoreboard under the scoreboard overlay rather than as a full panel and wraps it
	/// in a new controller; the caller owns both and must destroy the widget.
	/// </summary>
	protected void CreateScoreboard(out Scoreboard scoreboard, out ScoreboardController scoreboardController)
	{
		scoreboard = UIManager.Instance.CreateWidget<Scoreboard>(UIManager.Instance.PanelPrefabs.Scoreboard, UIManager.Instance.ScoreboardOverlayTransform);
		scoreboardController = new ScoreboardController(scoreboard);
	}
	
	public int GetTypeID()
	{
		return GetSerializationTypeID(this.GetType());
	}

	virtual public bool RequireConnectedAndReady()
	{
		return false;
	}

	// This maps GameState class types to numeric ids that can be synced up over the network:
	public static int GetSerializationTypeID(Type type)
	{
		Roost.Debug.Assert(type != null);
		// The ID is the hash of the type's full name string, so a sender and a receiver get the
		// same ID only if they compute the same string hash.
		return type.ToString().GetHashCode();
	}

	/// <summary>
	/// Only five state types are recognised, and each is built with its parameterless constructor;
	/// the GameState_GameOver built here asserts that it is not running on the server.
	/// </summary>
	public static GameState CreateFromSerializationTypeID(int stateTypeID)
	{
		GameState gameState = null;

		if (GetSerializationTypeID(typeof(GameState_GameOver)) == stateTypeID)
		{
			gameState = new GameState_GameOver();
		}
		else if (GetSerializationTypeID(typeof(GameState_Load)) == stateTypeID)
		{
			gameState = new GameState_Load();
		}
		else if (GetSerializationTypeID(typeof(GameState_Main)) == stateTypeID)
		{
			gameState = new GameState_Main();
		}
		else if (GetSerializationTypeID(typeof(GameState_HostMigration)) == stateTypeID)
		{
			gameState = new GameState_HostMigration();
		}
		else if (GetSerializationTypeID(typeof(GameState_CharacterSelection)) == stateTypeID)
		{
			gameState = new GameState_CharacterSelection();
		}
		else
		{
			// Any other ID fails the assert and the method returns null.
			Roost.Debug.Assert(false);
		}

		return gameState;
	}
}

public class GameState_Null : GameState
{
	public GameState_Null()
	{
	}
	
	override public void Update()
	{
	}
}

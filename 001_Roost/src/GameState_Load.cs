/*
 * Shows a loading screen, moves the client to the level the server names, then waits for the local
 * player's data before signalling that the game is ready. Initialize runs the base setup, builds
 * the loading screen and starts Load through m_coroutineKeeper. Subclasses can override Load and
 * AlwaysReloadLoadedScene, and can call this Load themselves once their own steps finish. The
 * message queue flag is switched off before the level change and back on two frames later.
 * OnEndState destroys the loading screen, so the screen must exist by then.
 */
using ExitGames.Client.Photon;
using System.Collections;
using UnityEngine;
using Debug = Roost.Debug;

public class GameState_Load : GameState
{
	/// <summary>
	/// Used by the timer in Load: if it runs out before the local player's data appears, the load
	/// is aborted and recovery runs.
	/// </summary>
	private const float kMaximumRemotePeerLoadTimeSeconds = 180;	// 3 minutes

	protected LoadingScreen m_loadingScreen;

	/// <summary>
	/// Starts true and is cleared by Load when the wait for player data ends, whether it succeeded
	/// or timed out.
	/// </summary>
	private bool m_isLoading = true;


	public GameState_Load () {
	}


	/// <summary>
	/// With true, the destination scene is loaded even when it is already the current one. With
	/// false, it is loaded only when the current and destination level definitions differ.
	/// </summary>
	protected virtual bool AlwaysReloadLoadedScene { get { return true; } }
	
	public bool IsLoading { get { return m_isLoading; } }

// ---------------------------------------------------------------------------
// ImplementorInterface : GameState
// ---------------------------------------------------------------------------

	public override void Initialize (GameState previousGameState) {
		GameState_Load_Initialize (previousGameState);
	}


	/// <summary>
	/// Puts the screen in its connecting look: spinner on, black background shown, image background
	/// hidden. SetupLoadingScreen later replaces the title, tip and background for the destination
	/// level.
	/// </summary>
	protected void GameState_Load_InitializeUI (GameState previousGameState) {
		// We are either loading the connection from the main menu or from another level...
		m_loadingScreen = UIManager.Instance.CreateWidget<LoadingScreen> (
									UIManager.Instance.PanelPrefabs.LoadingScreen,
									UIManager.Instance.LoadingScreenTransform);
		Debug.Assert (m_loadingScreen != null);
		m_loadingScreen.Title.text = "Connecting...";
		m_loadingScreen.Tip.text = string.Empty;
		m_loadingScreen.Spinner.SetActive (true);
		m_loadingScreen.BlackBackground.gameObject.SetActive (true);
		m_loadingScreen.ImageBackground.gameObject.SetActive (false);
	}


	protected void GameState_Load_Initialize (GameState previousGameState) {
		// Order matters: the UI must exist before Load starts, because Load calls
		// SetupLoadingScreen, which asserts that m_loadingScreen is set.
		GameState_Initialize (previousGameState);

		GameState_Load_InitializeUI (previousGameState);

		m_coroutineKeeper.StartCoroutine (Load ());
	}


	public override void Update () {
	}


	public override void OnEndState (GameState nextState) {
		Debug.Assert (m_loadingScreen != null);
		GameObject.Destroy (m_loadingScreen.gameObject);
		// Clearing the field means a second call trips the assert above instead of destroying
		// twice.
		m_loadingScreen = null;

		base.OnEndState (nextState);
	}

	
	protected virtual IEnumerator Load () {
		bool successfullyLoaded = true;

		// We need to wait until we get RPCs from the other players...
		ConnectionManager.Instance.IsRunningMessageQueue = false;

		// Are we going to a different level than the current one, If so update...
		LevelDefinition currentLevelDefinition = ApplicationManager.Instance.GetCurrentLevelDefinition ();
		Debug.Assert (currentLevelDefinition != null);
		LevelDefinition destinationLevelDefinition = ConnectionManager.Instance.GetServerLevelDefinition ();
		Debug.Assert (destinationLevelDefinition != null);

		UnityEngine.Debug.Log ("Current level definition: " + currentLevelDefinition.PrettySceneName);
		UnityEngine.Debug.Log ("Destination level definition: " + destinationLevelDefinition.PrettySceneName);

		SetupLoadingScreen (destinationLevelDefinition);

		// Example: with AlwaysReloadLoadedScene false and equal definitions, LoadLevel is skipped
		// and the current scene stays.
		if ((AlwaysReloadLoadedScene) || (currentLevelDefinition != destinationLevelDefinition)) {
			ApplicationManager.Instance.LoadLevel (destinationLevelDefinition);
		}

		// The queue flag is re-enabled only after two end-of-frame waits. The assert below expects
		// nothing to have switched it on in between.
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();

		Debug.Assert(ConnectionManager.Instance.IsRunningMessageQueue == false);
		ConnectionManager.Instance.IsRunningMessageQueue = true;

		Roost.Timer loadTimer = new Roost.Timer (kMaximumRemotePeerLoadTimeSeconds);
		
		// Wait until the local player's data has arrived, or give up when the timer runs out...
		while (successfullyLoaded && !(ApplicationManager.Instance.Data.GetPlayerDataFromPhotonPlayer (PhotonNetwork.player) != null)) {
			// The loop ends as soon as player data exists. On timeout the flag turns false, and
			// the loop exits after one more frame wait.
			if (loadTimer.HasElapsed) {
				successfullyLoaded = false;
			}
			yield return new WaitForEndOfFrame ();
		}

		m_isLoading = false;

		if (successfullyLoaded) {
			ApplicationManager.Instance.SignalGameLoadedAndReady ();
		} else {
			// The coroutine waits on the recovery routine rather than finishing immediately.
			yield return ApplicationManager.Instance.AbortStateAndRecover (false);
		}
	}


	protected void SetupLoadingScreen(LevelDefinition levelDefinition) {
		Debug.Assert (m_loadingScreen != null);
		Debug.Assert (levelDefinition != null);
		
		// Non-playable levels get an empty title and tip.
		m_loadingScreen.Title.text = levelDefinition.IsPlayable ? string.Format ("Loading: {0}", levelDefinition.PrettySceneName) : string.Empty;
		m_loadingScreen.Tip.text = levelDefinition.IsPlayable ? GetRandomTip () : string.Empty;
		
		// Exactly one background ends up active: the level's image if it has one, otherwise the
		// black one.
		if (levelDefinition.LoadingImage != null) {
			m_loadingScreen.BlackBackground.gameObject.SetActive (false);
			m_loadingScreen.ImageBackground.gameObject.SetActive (true);
			m_loadingScreen.ImageBackground.sprite = levelDefinition.LoadingImage;
		} else {
			m_loadingScreen.ImageBackground.gameObject.SetActive (false);
			m_loadingScreen.BlackBackground.gameObject.SetActive (true);
		}
	}
	

	protected static string GetRandomTip () {
		string [] randomTips = new string[] {
			"Hold Dodge to sprint.",
			"A control diagram can be found in the Help menu.",
			"Press 'T' to chat. Teamwork and planning leads to victory!",
			"XP gained from smashing crates and finding Artifacts is shared with your teammates. Pick'em up for the greater good!",
			"If all players are defeated or an objective is failed, the game will reset to the last checkpoint.",
			"Trouble reviving teammates? Have one teammate defend you while you revive the fallen player.",
			"Be sure to smash crates. You may find some loot!",
			"Land 12 consecutive hits with melee or ranged attacks to earn special.",
			"Experiment with different skill combinations!  Your character's skills reset after each game.",
			"Complete challenges to unlock powerful abilities.",
			"You won't have enough skill points to buy every skill.  Plan carefully!",
			"Each character has two unique passive abilities.",
			"Get the Medic skill to quickly revive fallen teammates.",
			"Reviving teammates earns you bonus XP.  Friendship is magic!",
			"You can dodge while in mid-air.",
			"Try shooting during a melee combo to perform a powerful blast attack!",
			"Some tougher enemies are immune to regular ranged attacks.",
			"Hunt for artifacts to gain bonus XP!",
			"Oobleck is a type of fluid that has properties of both liquids and solids. Neat!",
			"If your aura is depleted, run for cover until it regenerates.",
			"Contrary to popular belief, Professor Port waxes his mustache only every other day.",
			"Try to receive the Flawless Wave bonus while defending the control center.",
			"If two players tie during a wave they both receive the Wave MVP bonus.",
			"Remember: this game is still in development. Pardon our dust."
		};

		// The integer overload of Random.Range excludes its upper bound, so with 24 tips the index
		// runs from 0 to 23.
		return randomTips[Random.Range (0, randomTips.Length)];
	}
}

using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Roost;
using Debug = Roost.Debug;

/// <summary>
/// Transition state that shows a panel, waits for the end of the frame, then calls the completion
/// callback if one was given.
/// </summary>
public class GameState_ReturnToShell : GameState
{
	private ReturnToShellPanel m_panel = null;
	private System.Action m_onStateComplete = null;

	public GameState_ReturnToShell(System.Action onStateComplete) : base()
	{
		Debug.Assert(null != onStateComplete);

		// Notify whomever put you in here that the restart has completed.
		m_onStateComplete = onStateComplete;
	}

	/// <summary>
	/// Without a callback, Restart does nothing after the wait, and some other code must end the
	/// state.
	/// </summary>
	public GameState_ReturnToShell() : base()
	{
	}

	public override void Initialize(GameState previousGameState)
	{
		base.Initialize(previousGameState);

		m_panel = UIManager.Instance.CreatePanel<ReturnToShellPanel>(UIManager.Instance.PanelPrefabs.ReturnToShellScreen);

		// Wait a frame so all previous panels get destroyed.
		m_coroutineKeeper.StartCoroutine(Restart());
	}

	/// <summary>
	/// Empty on purpose: all of this state's work happens in the Restart coroutine.
	/// </summary>
	public override void Update()
	{
	}

	private IEnumerator Restart()
	{
		// Wait until fixedupdate and late-update loops are done answering questions for the old level before
		//  obliterating it.
		yield return new WaitForEndOfFrame();

		// Notify whomever put you in here that the restart has completed.
		if (null != m_onStateComplete)	// This may not be passed in - if so just end the state.
		{
			m_onStateComplete();
		}
	}

	public override void OnEndState(GameState nextGameState)
	{
		// The panel is created in Initialize and destroyed here, so it spans the whole transition.
		UIManager.Instance.DestroyPanel(m_panel);

		base.OnEndState (nextGameState);
	}
}

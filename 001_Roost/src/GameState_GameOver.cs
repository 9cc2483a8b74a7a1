/*
 * Runs the end-of-game screen: it fades in an end panel, then fills and shows the scoreboard, then
 * waits before reporting completion. The server builds this state with a completion callback, and
 * clients use the parameterless constructor, so only the server ends the state when the timers run
 * out. OnEndState destroys both widgets before the base releases the coroutine keeper.
 */
using System;
using System.Collections;
using UnityEngine;
using Roost;
using Debug = Roost.Debug;

public class GameState_GameOver : GameState
{
	public GameState_GameOver(Action onStateComplete)
	{
		Debug.Assert(ConnectionManager.Instance.IsServer);
		Debug.Assert(onStateComplete != null);
		m_onStateComplete = onStateComplete;
	}

	public GameState_GameOver()
	{
		Debug.Assert(!ConnectionManager.Instance.IsServer);
	}
	
	override public void Initialize(GameState previousGameState)
	{
		base.Initialize(previousGameState);

		m_endPanel = UIManager.Instance.CreatePanel<RTXEndPanel>(UIManager.Instance.PanelPrefabs.RTXEndPanel);

		CreateScoreboard(out m_scoreboard, out m_scoreboardController);

		m_scoreboard.gameObject.SetActive(false);
		m_scoreboard.Background.SetActive(false);

		// The coroutine is owned by the state's keeper, so ending the state stops it.
		m_coroutineKeeper.StartCoroutine(this.FadeToBlackAndRestart());
	}
	
	override public void Update()
	{
	}

	/// <summary>
	/// For example, one second into the two-second fade the panel alpha is 0.5; after the loop it
	/// is set to exactly 1, since the last frame may end below 1.
	/// </summary>
	private IEnumerator FadeToBlackAndRestart()
	{
		var timer = new Timer(kFadeTimeSeconds);

		while (!timer.HasElapsed)
		{
			m_endPanel.CanvasGroup.alpha = timer.Progress01;
			yield return new WaitForEndOfFrame();
		}

		m_endPanel.CanvasGroup.alpha = 1f;

		m_scoreboardController.Update(GameManager.Instance.GameData);
		m_scoreboard.gameObject.SetActive(true);

		// Clients have no callback, so for them the coroutine simply ends after this wait.
		yield return new WaitForSeconds(kTimeUntilRestartSeconds);

		if (m_onStateComplete != null)
			m_onStateComplete();
	}

	public override void OnEndState(GameState nextGameState)
	{
		UIManager.Instance.DestroyPanel(m_endPanel);

		GameObject.Destroy(m_scoreboard.gameObject);

		base.OnEndState(nextGameState);
	}

	const float kFadeTimeSeconds = 2f;
	const float kTimeUntilRestartSeconds = 10f;

	RTXEndPanel m_endPanel;

	Scoreboard m_scoreboard;
	ScoreboardController m_scoreboardController;

	//  m_onStateComplete - Action called when winscreen is done with its timer.

	System.Action m_onStateComplete;
}

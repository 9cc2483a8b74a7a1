/*
 * Abstract base for a game challenge. The constructor checks and stores the mode and challenge
 * action and creates the coroutine keeper that subclasses start their work on. Subclasses
 * implement StartChallenge and Update. Defeat fires the action's defeat trigger and then ends the
 * challenge through the current mode. CleanUp releases the keeper and nulls it, so no coroutine
 * can be started on it afterwards.
 */
using UnityEngine;


public abstract class GameChallenge
{
    protected readonly GameMode m_gameMode;
    protected readonly GameChallengeAction m_gameChallengeAction;

    protected Roost.CoroutineKeeper m_coroutineKeeper;


    public abstract void StartChallenge();
    public abstract void Update();

    public GameChallenge(GameMode gameMode, GameChallengeAction gameChallengeAction)
    {
        Roost.Debug.Assert(gameMode != null);
        m_gameMode = gameMode;

        Roost.Debug.Assert(gameChallengeAction != null);
        m_gameChallengeAction = gameChallengeAction;

        m_coroutineKeeper = Roost.CoroutineKeeper.Create();
    }

    protected GameData Data
    {
        get
        {
            // Data reads through the GameManager singleton on every access rather than caching the
            // game data.
            return GameManager.Instance.GameData;
        }
    }


    protected virtual void Defeat()
    {
        TriggeredAction action = m_gameChallengeAction.OnDefeat;
        if (action != null)
        {
            action.Activate(null);
        }
        // The mode is told the challenge is complete exactly as on a win, since
        // CompleteGameChallenge takes no argument; only the OnDefeat trigger sets defeat apart.
        GameManager.Instance.Mode.CompleteGameChallenge();
    }

    public virtual void CleanUp()
    {
        m_coroutineKeeper.Release();
        m_coroutineKeeper = null;
    }
}

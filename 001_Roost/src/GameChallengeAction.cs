/*
 * Base for triggered actions that start a game challenge. On activation it asserts that it runs on
 * the server, asks the subclass for a challenge, and registers that challenge with the game mode.
 * It then either hands the challenge to a begin-challenge action or starts it directly. Subclasses
 * supply only ConstructGameChallenge.
 */
using UnityEngine;
using Roost;

// abstract class GameChallengeAction
//
// A triggered action associated with the beginning of a challenge
//

public abstract class GameChallengeAction : TriggeredAction
{
    #region Members

    [SerializeField]
    private BeginChallengeAction m_beginChallengeAction;
    public TriggeredAction OnDefeat;

    #endregion

    #region Public Functions

    protected abstract GameChallenge ConstructGameChallenge();

    #endregion

    #region Private Functions

    /// <summary>
    /// Sealed so subclasses cannot change this sequence; it does not call Complete itself.
    /// </summary>
    protected sealed override void OnActivated()
    {
        Roost.Debug.Assert( ConnectionManager.Instance.IsServer );

        Roost.Debug.Assert( GameManager.Instance.Mode != null );

        GameChallenge challenge = ConstructGameChallenge();
        Roost.Debug.Assert( challenge != null );

        GameManager.Instance.Mode.SetupGameChallenge( challenge );

        if( m_beginChallengeAction != null )
        {
            m_beginChallengeAction.InitializeBeginChallengeAction( challenge );
        }
        else
        {
            challenge.StartChallenge();
        }
    }

    #endregion
}

using UnityEngine;

public class BeginChallengeAction : TriggeredAction
{
    private GameChallenge m_gameChallenge;

    // This is called from GameChallenge directly so we can begin the challenge in a
    // customized way, presumably by enabling entities.
    public void InitializeBeginChallengeAction(GameChallenge gameChallenge)
    {
        Roost.Debug.Assert(gameChallenge != null);
        // This may only be initialized once per action.
        Roost.Debug.Assert(m_gameChallenge == null);

        m_gameChallenge = gameChallenge;
    }

    /// <summary>
    /// Complete is never called here, so starting the challenge has to handle any follow-up itself.
    /// </summary>
    protected override void OnActivated()
    {
        if(m_gameChallenge != null)
        {
            m_gameChallenge.StartChallenge();
        }
        else
        {
            Debug.LogError("This BeginChallengeAction was never initialized with a GameChallenge!");
        }
    }
}

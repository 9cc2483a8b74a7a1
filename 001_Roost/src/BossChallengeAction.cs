using UnityEngine;

/// <summary>
/// Boss-specific data is assigned in the inspector through this base type.
/// </summary>
public abstract class ActionDataSource : MonoBehaviour
{
    // Empty base class instead of interface because you can't set an interface as an action
    // data source in the editor.
}

public class DeathstalkerActionData : ActionDataSource
{
    public TriggeredAction Earthquake;
}

public class BossChallengeAction : GameChallengeAction
{
    public Spawner BossSpawner;
    public ActionDataSource BossActionData;

    protected override GameChallenge ConstructGameChallenge()
    {
        // A fresh boss challenge is built for the current game mode every time this is called.
        return new GameChallengeBoss(GameManager.Instance.Mode, this);
    }
}

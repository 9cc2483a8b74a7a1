using UnityEngine;
using Roost;

// PayloadChallengeAction
// 
// Instantiate an object, configure it to behave differently for the game mode
//
// Example Use:
// - On level load
// -- designer runs the triggered action
// -- spawns some player controlled payload car thing
// -- configure it's values based on the path (i.e., motor is slow but has huge battery, wheels are fast but have a crappy battery)
// -- spawn some fuel missions that give you points, but also give you more time from the start of the mission


public class PayloadChallengeAction : GameChallengeAction
{
    /// <summary>
    /// Prefabs required for the challenge
    /// </summary>
    /// 
    public PayloadCart PayloadCartPrefab;
    public RandomCharacterMessage RandomOutOfFuelMessage;

    /// <summary>
    /// Location along the path that show the confirmed outer bounds of progress
    /// </summary>
    /// 
    public PayloadTrackPoint[] TrackPoints = new PayloadTrackPoint[0];

    /// <summary>
    /// Values for determining player motion and game timings
    /// </summary>
    /// 
    public float ForwardSpeed = 3f;
    public float BackwardSpeed = .5f;
    public float FuelUsageSpeed = 5f;
    public float FuelAmountPerUnit = 100f;
    public float TimeLimitSeconds = 600f;

    protected override GameChallenge ConstructGameChallenge()
    {
        Roost.Debug.Assert( ConnectionManager.Instance.IsServer );
        // Passes itself so the challenge reads the prefabs, track points and tuning fields below.
        GameChallengePayload gameChallenge = new GameChallengePayload( GameManager.Instance.Mode, this );

        return gameChallenge;
    }
}

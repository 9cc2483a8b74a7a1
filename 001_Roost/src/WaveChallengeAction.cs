using Roost;

/// <summary>
/// Begins a challenge of waves of encounters, one after the other, with awards after each wave.
/// </summary>
public class WaveChallengeAction : GameChallengeAction
{
  public WaveDefinition[] Waves = new WaveDefinition[0];
  public float TimeBetweenWavesSeconds = 5f;

  public AwardDefinition Award_WaveComplete;
  public AwardDefinition Award_WaveMVP;

  protected override GameChallenge ConstructGameChallenge()
  {
    return new GameChallengeWaves(GameManager.Instance.Mode, this);
  }
}

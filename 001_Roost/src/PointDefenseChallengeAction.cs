using Roost;
using UnityEngine;

/// <summary>
/// A wave challenge fought around a generator and its substations, which the challenge spawns; the
/// challenge is lost when the generator is destroyed. Thresholds are health fractions (0 to 1).
/// </summary>
public class PointDefenseChallengeAction : WaveChallengeAction
{
  [Header("Generator")]
  public Prop PrimaryPointEntityPrefab;
  public Transform GeneratorSpawnPoint;
  public string PointLabel = "GENERATOR";
  public AlertMessage GeneratorUnderAttackAlert;
  public float GeneratorLowHealthThreshold = 0.25f;
  public CharacterMessageDefinition GeneratorLowHealthMessage;

  [Header("Substations")]
  public Prop SecondaryPointEntityPrefab;
  public Transform[] SubstationSpawnPoints = new Transform[0];
  public AlertMessage SubstationUnderAttackAlert;
  public float SubstationLowHealthThreshold = 0.25f;
  public CharacterMessageDefinition SubstationLowHealthMessage;
  public CharacterMessageDefinition OneSubstationLeftMessage;
  public CharacterMessageDefinition AllSubstationsDestroyedMessage;

  [Header("Awards")]
  public AwardDefinition Award_FlawlessWave;

  protected override GameChallenge ConstructGameChallenge()
  {
    return new GameChallengePointDefense(GameManager.Instance.Mode, this);
  }
}

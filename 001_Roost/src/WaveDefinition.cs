/// <summary>
/// One wave of a wave challenge: encounters activated together, with optional actions at its start
/// and end.
/// </summary>
[System.Serializable]
public class WaveDefinition
{
  public Encounter[] Encounters = new Encounter[0];
  public TriggeredAction OnWaveStarted;
  public TriggeredAction OnWaveComplete;
}

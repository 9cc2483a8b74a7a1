using UnityEngine;


/// <summary>
/// a point in the level to spawn fuel and track the payload progress
/// </summary>

public class PayloadTrackPoint : MonoBehaviour
{
    public TriggeredAction OnPointComplete;
    public bool StartDefeatTimer = false;
    public bool IsCheckpoint = true;
    public PayloadFuelPoint[] FuelSpawnPoints = new PayloadFuelPoint[0];

    /// <summary>
    /// Read by the payload challenge; nothing here enforces these limits.
    /// </summary>
    public int MaxActiveFuel = 1;
    public float FuelSpawnInterval = 10;

}

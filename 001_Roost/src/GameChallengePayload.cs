/*
 * Drives a cart along an ordered list of track points. The constructor spawns the cart on the
 * first point and registers ConsumeFuel, so each delivery turns a player's carried fuel into one
 * shared supply. While that supply is positive, Update pushes the cart toward the next point and
 * burns fuel. When the supply is empty, the cart rolls back and may drop to the previous segment
 * unless its point is a checkpoint. Reaching the last point destroys the cart and completes the
 * challenge, and a point flagged to start the defeat timer can end it in Defeat. A coroutine
 * meanwhile keeps fuel pickups supplied on the current point's spawn points.
 */
using System;
using System.Collections;
using System.Linq;
using Roost;
using UnityEngine;
using Debug = Roost.Debug;


public class GameChallengePayload : GameChallenge
{
    private readonly PayloadChallengeAction m_payloadChallengeAction;
    private PayloadCart m_payloadCart;
    /// <summary>
    /// Index of the start point of the segment the cart is on; the segment's end point is at this
    /// index plus one.
    /// </summary>
    private int m_trackPointIndex;
    /// <summary>
    /// Shared fuel pool for all players, in the same units FuelUsageSpeed drains per second.
    /// </summary>
    private float m_fuelSupply;
    private Timer m_gameOverTimer;


    public GameChallengePayload(GameMode gameMode, PayloadChallengeAction payloadChallengeAction)
        : base(gameMode, payloadChallengeAction)
    {
        m_payloadChallengeAction = payloadChallengeAction;

        Debug.Assert(m_payloadChallengeAction != null);
        m_payloadCart = Util.NetworkInstantiatePrefabOnSpawnPoint<PayloadCart>(m_payloadChallengeAction.PayloadCartPrefab,
            m_payloadChallengeAction.TrackPoints.First().transform);
        Debug.Assert(m_payloadCart != null);
        m_payloadCart.InitializePayloadCart(ConsumeFuel);
    }


    public override void StartChallenge()
    {
        m_coroutineKeeper.StartCoroutine(SpawnFuel_Coroutine());
    }


    public override void CleanUp()
    {
        GameData gameData = GameManager.Instance.GameData;
        Debug.Assert(gameData != null);
        gameData.ShowPayloadUI = false;
        gameData.ShowTimer = false;
        foreach (PlayerData playerData in gameData.Players)
        {
            playerData.FuelCount = 0;
        }

        base.CleanUp();
    }


    public override void Update()
    {
        GameData gameData = GameManager.Instance.GameData;
        Debug.Assert(gameData != null);


        // The index must stay below the last point because the segment's end is read at index + 1.
        // Arriving at the last point completes the challenge in that same frame.
        Debug.Assert(m_trackPointIndex < m_payloadChallengeAction.TrackPoints.Length - 1);
        PayloadTrackPoint currentTrackPoint = m_payloadChallengeAction.TrackPoints[m_trackPointIndex];
        Debug.Assert(currentTrackPoint != null);
        // The defeat timer starts only once, on the first frame the cart's segment begins at a
        // flagged point. The expiry is stored as network time plus the limit for the UI, while
        // m_gameOverTimer measures the same limit locally.
        if (m_gameOverTimer == null && currentTrackPoint.StartDefeatTimer)
        {
            gameData.ShowTimer = true;
            gameData.TimerLabel = "TIME UNTIL DETONATION - ";
            gameData.NetworkTimerExpireTime = (float)PhotonNetwork.time + m_payloadChallengeAction.TimeLimitSeconds;
            m_gameOverTimer = new Timer(m_payloadChallengeAction.TimeLimitSeconds);
        }
        if (m_gameOverTimer != null && m_gameOverTimer.HasElapsed)
        {
            // Defeat does not return early, so the rest of this frame's cart movement still runs
            // after it.
            Defeat();
        }

        Transform currentTransform = currentTrackPoint.transform;
        Debug.Assert(currentTransform != null);
        Transform nextTransform = m_payloadChallengeAction.TrackPoints[m_trackPointIndex + 1].transform;
        Debug.Assert(nextTransform != null);
        // The cart faces along the current segment every frame, including while it rolls backward.
        m_payloadCart.transform.forward = nextTransform.position - currentTransform.position;

        float percentCompletedBetweenPoints = 0;

        // want to move the cart towards the next trackpoint
        if (m_fuelSupply > 0)
        {
            // The cart moves along the segment at ForwardSpeed per second. Progress is the
            // distance from the segment start divided by the segment length: for example, 3 units
            // into a 12-unit segment gives 0.25.
            m_payloadCart.transform.position += (nextTransform.position - currentTransform.position).normalized * m_payloadChallengeAction.ForwardSpeed * Time.deltaTime;
            percentCompletedBetweenPoints =
                    (m_payloadCart.transform.position - currentTransform.position).magnitude /
                    (nextTransform.position - currentTransform.position).magnitude;
            if (percentCompletedBetweenPoints >= 1.0f)
            {
                // On overshoot the cart snaps onto the next point and the index advances, so any
                // extra distance from this frame is dropped.
                m_payloadCart.transform.position = nextTransform.position;
                ++m_trackPointIndex;
                TriggeredAction onPointComplete = m_payloadChallengeAction.TrackPoints[m_trackPointIndex].OnPointComplete;
                if (onPointComplete != null)
                {
                    onPointComplete.Activate(null);
                }
                // reached last track point
                if (m_trackPointIndex == m_payloadChallengeAction.TrackPoints.Length - 1)
                {
                    // The cart is network-destroyed before the action and the mode are told that
                    // the challenge is complete.
                    Util.NetworkDestroy(m_payloadCart.gameObject);
                    m_payloadChallengeAction.Complete();
                    GameManager.Instance.Mode.CompleteGameChallenge();
                }
            }

            // Fuel drains by FuelUsageSpeed per second and is floored at exactly 0, which lets the
            // equality test below fire.
            m_fuelSupply = Mathf.Max(m_fuelSupply - m_payloadChallengeAction.FuelUsageSpeed * Time.deltaTime, 0);

            // out of fuel show message
            if (m_fuelSupply == 0 && m_payloadChallengeAction.RandomOutOfFuelMessage != null)
            {
                // The message fires on the frame the supply reaches zero. Later frames take the
                // rollback branch, so the message repeats only after fuel is added and runs out
                // again.
                CharacterMessageDefinition charMessage = RandomCharacterMessage.GetRandomCharacterMessage(
                    m_payloadChallengeAction.RandomOutOfFuelMessage, null);
                if (charMessage != null)
                {
                    GameManager.Instance.ShowCharacterMessage(charMessage, false);
                }
            }
        }
        else
        {
            // Rollback moves the cart toward the segment start at BackwardSpeed per second.
            m_payloadCart.transform.position += (currentTransform.position - nextTransform.position).normalized * m_payloadChallengeAction.BackwardSpeed * Time.deltaTime;

            // if moved too far back go back to current point
            if ((m_payloadCart.transform.position - nextTransform.position).sqrMagnitude > (nextTransform.position - currentTransform.position).sqrMagnitude)
            {
                // The test trips once the cart is farther from the next point than the segment is
                // long, that is, once it has passed behind the segment start. The cart then snaps
                // to that start and progress stays 0 for this frame.
                m_payloadCart.transform.position = currentTransform.position;
                // shouldn't roll back on checkpoints
                if (m_trackPointIndex > 0 && !m_payloadChallengeAction.TrackPoints[m_trackPointIndex].IsCheckpoint)
                {
                    // move to previous pair of points
                    --m_trackPointIndex;
                }
            }
            else
            {
                percentCompletedBetweenPoints = (m_payloadCart.transform.position - currentTransform.position).magnitude /
                    (nextTransform.position - currentTransform.position).magnitude;
            }
        }

        // update UI
        gameData.ShowPayloadUI = true;
        // Progress is the number of whole segments done plus the fraction of the current one,
        // divided by the segment count: for example, index 2 at 0.5 with 5 points gives 2.5 / 4 =
        // 0.625. The clamp covers the arrival frame, where the fraction can exceed 1.
        gameData.PayloadProgress = Mathf.Clamp01(((float)m_trackPointIndex + percentCompletedBetweenPoints) / (m_payloadChallengeAction.TrackPoints.Length - 1));
        // The #00 format rounds to a whole number with at least two digits, so 7.2% reads "07%".
        string progressString = String.Format("PROGRESS {0:#00}%", gameData.PayloadProgress * 100.0f);
        string fuelString = "FUEL: " + (m_fuelSupply > 0 ? m_fuelSupply.ToString("##0") : "EMPTY");
        gameData.PayloadLabel = progressString + " " + fuelString;
    }

    /// <summary>
    /// Never exits on its own. Each pass checks whether pickups lying out plus players carrying
    /// fuel fall short of the current point's cap. If they do, it waits that point's spawn interval
    /// and then puts fuel on a free spawn point, retrying every frame until one is free.
    /// </summary>
    private IEnumerator SpawnFuel_Coroutine()
    {
        int activeFuelPoints = 0;
        while (true)
        {
            PayloadTrackPoint currentTrackPoint = m_payloadChallengeAction.TrackPoints[m_trackPointIndex];
            Debug.Assert(currentTrackPoint != null);
            // The cap is the smaller of MaxActiveFuel and the number of spawn points. For example,
            // a max of 3 with 2 points caps at 2; one pickup lying out plus one carrying player
            // makes 2, so nothing spawns.
            if (activeFuelPoints + NumPlayersWithFuel() < Mathf.Min(currentTrackPoint.MaxActiveFuel, currentTrackPoint.FuelSpawnPoints.Length))
            {
                yield return new WaitForSeconds(currentTrackPoint.FuelSpawnInterval);
                while (true)
                {
                    PayloadFuelPoint fuelPoint = GetPayloadFuelPoint(
                        m_payloadChallengeAction.TrackPoints[m_trackPointIndex].FuelSpawnPoints);
                    if (fuelPoint != null)
                    {
                        ++activeFuelPoints;
                        // The active count drops only when the fuel point invokes this callback.
                        fuelPoint.AddFuel(() =>
                        {
                            --activeFuelPoints;
                        });
                        break;
                    }
                    else
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
                
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// A point whose LastFuelTime is exactly 0 counts as never used, and such points are picked at
    /// random first. Otherwise the free point with the oldest LastFuelTime wins. Null comes back
    /// when every point is null or already holds fuel.
    /// </summary>
    private PayloadFuelPoint GetPayloadFuelPoint(PayloadFuelPoint[] payloadFuelPoints)
    {
        var validFuelPoints = payloadFuelPoints.Where(point => point != null && !point.HasFuel);
        PayloadFuelPoint[] neverUsedPoints = validFuelPoints.Where(point => point.LastFuelTime == 0.0f).ToArray();
        if (neverUsedPoints.Length > 0)
        {
            return neverUsedPoints[UnityEngine.Random.Range(0, neverUsedPoints.Length)];
        }
        else
        {
            return validFuelPoints.OrderBy(point => point.LastFuelTime).FirstOrDefault();
        }
    }


    /// <summary>
    /// Converts the player's whole carried count at FuelAmountPerUnit and zeroes it: for example, 3
    /// units at 20 each adds 60 to the supply. A player with no fuel adds nothing.
    /// </summary>
    private void ConsumeFuel(int playerIndex)
    {
        Debug.Assert(playerIndex >= 0);
        Debug.Assert(playerIndex < GlobalSettings.MaxPlayersInRoom);
        PlayerData playerData = GameManager.Instance.GameData.Players[playerIndex];
        Debug.Assert(playerData != null);
        m_fuelSupply += playerData.FuelCount * m_payloadChallengeAction.FuelAmountPerUnit;
        playerData.FuelCount = 0;
    }

    private int NumPlayersWithFuel()
    {
        // This counts carrying players rather than units, so a player holding several units counts
        // once.
        return GameManager.Instance.GameData.ValidPlayers.Where(player => player.FuelCount > 0).Count();
    }
}

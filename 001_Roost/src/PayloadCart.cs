/*
 * Each frame, shows the fuel deposit point and hides a marker when the local player carries fuel,
 * resets the deposit point after each activation, and spins the wheels and switches sounds from
 * the cart's smoothed movement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Roost;
using UnityEngine;

public class PayloadCart : BaseEntity
{
    [SerializeField] private POITarget m_poiTarget;

    [SerializeField] private ActivatableObject m_activatableObject;

    [SerializeField] private AudioSource m_movingAudio;

    [SerializeField] private AudioSource m_stationaryAudio;

    [SerializeField] private Rotate[] m_wheels = new Rotate[0];

    [SerializeField] private float m_wheelCoefficient = 20;

    private Vector3 m_previousLocation = Vector3.zero;

    private Queue<float> m_speeds = new Queue<float>();

    /// <summary>
    /// The callback is passed on to the deposit point; when none is assigned, nothing is
    /// registered.
    /// </summary>
    public void InitializePayloadCart(Action<int> onFuelDeposited)
    {
        if (m_activatableObject != null)
        {
             m_activatableObject.RegisterOnActivatedCallback(onFuelDeposited);
        }
    }

    protected override void Start()
    {
        base.Start();
        // Seeding the previous position keeps the first frame from measuring movement from the
        // world origin.
        m_previousLocation = transform.position;
    }

    protected override void Update()
    {
        base.Update();

        bool hasFuel = false;

        if (GameManager.Instance.LocalPlayer != null && GameManager.Instance.LocalPlayer.Data != null)
        {
            hasFuel = GameManager.Instance.LocalPlayer.Data.FuelCount > 0;
        }
        
        if (m_poiTarget != null)
        {
            m_poiTarget.Show = !hasFuel;
        }

        m_activatableObject.gameObject.SetActive(hasFuel);

        // Resetting right after activation readies the point for the next deposit.
        if (m_activatableObject.Activated)
        {
            m_activatableObject.Reset();
        }

        var movingVector = transform.position - m_previousLocation;
        // Any angle under 90 degrees from forward counts as forward motion; a cart at rest (no
        // movement, which the angle would read as 0 degrees) reads as backward.
        var directionSign = (movingVector != Vector3.zero && Vector3.Angle(movingVector, transform.forward) < 90 ? 1 : -1);
        // Per-frame speed, e.g. 0.1 units moved in 0.02 seconds gives 5 units per second.
        var nowSpeed = movingVector.magnitude / Time.deltaTime;
        m_speeds.Enqueue(nowSpeed);

        // Keeps the last 10 samples, so wheel speed is a moving average that smooths frame jitter.
        if(m_speeds.Count > 10)
        {
            m_speeds.Dequeue();
        }

        var avgSpeed = m_speeds.Average();
        
        foreach (var wheel in m_wheels)
        {
            // E.g. an average of 2 with coefficient 20 gives 40, negated when the cart is not
            // moving forward.
            wheel.RotationAmount = avgSpeed * m_wheelCoefficient * directionSign;
        }
        
        m_previousLocation = transform.position;

        if (m_movingAudio != null)
        {
            // Only forward motion plays the moving sound; rest and backward motion play the
            // stationary one.
            m_movingAudio.enabled = directionSign > 0;
        }

        if (m_stationaryAudio != null)
        {
            m_stationaryAudio.enabled = directionSign <= 0;
        }
    }
}

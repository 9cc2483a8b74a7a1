/*
 * Lets the local player activate an object by standing in its trigger collider and pressing
 * Interact. Each client tracks whether its own player is inside and shows a world-space prompt
 * widget or a point-of-interest marker to match. A press sends Activate_RPC to the master client,
 * which runs the linked action and the registered callback once. The master then streams
 * m_activated to the other clients through OnPhotonSerializeView.
 */
using UnityEngine;
using System;
using Photon;
using Roost;

[RequireComponent(typeof(PhotonView))]
[RequireComponent(typeof(Collider))]
public class ActivatableObject : Photon.MonoBehaviour
{
    /// <summary>
    /// Optional; when it is set, Activate_RPC activates it with a null argument.
    /// </summary>
    [SerializeField]
    private TriggeredAction m_triggerdAction;
    [SerializeField]
    private WorldWidget m_worldWidgetPrefab;
    [SerializeField]
    private POITarget m_poiTarget;
    [SerializeField]
    private Collider m_collider;

    /// <summary>
    /// Set only on the server; receives the index of the player whose press was accepted.
    /// </summary>
    Action<int> m_onActivated;

    WorldWidget m_worldWidgetInstance;
    /// <summary>
    /// Written by Activate_RPC on the master and received by the other clients through the photon
    /// stream.
    /// </summary>
    bool m_activated;
    /// <summary>
    /// Tracks only the local player's own character, so every client keeps its own value.
    /// </summary>
    bool m_isPlayerInside;

    public bool Activated { get { return m_activated; } }

    public void RegisterOnActivatedCallback(Action<int> onActivated)
    {
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);
        m_onActivated = onActivated;
    }

    /// <summary>
    /// Does nothing if not yet activated; otherwise it also clears m_isPlayerInside, so the prompt
    /// stays hidden until the next OnTriggerEnter.
    /// </summary>
    public void Reset()
    {
        if (m_activated)
        {
            m_activated = false;
            m_isPlayerInside = false;
        }
    }

    private void Awake()
    {
        Roost.Debug.Assert(m_worldWidgetPrefab != null);
        Roost.Debug.Assert(m_poiTarget != null);
        Roost.Debug.Assert(m_collider != null);
    }

    private void Start()
    {
        Util.SetupPhotonView(this, photonView, ViewSynchronization.Unreliable);
        // The widget is parented under the world UI rather than this object, then told to follow
        // this transform.
        m_worldWidgetInstance = Util.InstantiatePrefabAsChild<WorldWidget>(m_worldWidgetPrefab, WorldUI.Instance.EnemyBarTransform);
        Roost.Debug.Assert(m_worldWidgetInstance);
        m_worldWidgetInstance.Initialize(transform);
        // Forced to a trigger so that player contact reaches OnTriggerEnter and OnTriggerExit.
        m_collider.isTrigger = true;
    }

    private void Update()
    {
        // The marker shows while the player is away and the prompt shows while they are inside;
        // both hide once activated.
        m_poiTarget.Show = !m_activated && !m_isPlayerInside;
        m_worldWidgetInstance.gameObject.SetActive(!m_activated && m_isPlayerInside);

        // This still sends on presses after activation, but the m_activated guard in Activate_RPC
        // ignores them.
        if (m_isPlayerInside && ApplicationManager.Instance.PlayerInput.Interact.WasPressed)
        {
            photonView.RPC("Activate_RPC", PhotonTargets.MasterClient, new object[] { GameManager.Instance.LocalPlayer.PlayerIndex });
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        PlayerCharacter player = other.gameObject.GetComponent<PlayerCharacter>();

        // Other players' characters are ignored, because each client reports presses only for its
        // own player.
        if (player != null && GameManager.Instance.LocalPlayer == player)
        {
            m_isPlayerInside = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PlayerCharacter player = other.gameObject.GetComponent<PlayerCharacter>();

        if (player != null && GameManager.Instance.LocalPlayer == player)
        {
            m_isPlayerInside = false;
        }
    }

    /// <summary>
    /// The widget may not exist yet if the object is disabled before Start has run.
    /// </summary>
    private void OnDisable()
    {
        m_isPlayerInside = false;

        if (m_worldWidgetInstance != null)
        {
            m_worldWidgetInstance.gameObject.SetActive(false);
        }
    }

    [PunRPC]
    private void Activate_RPC(int playerIndex)
    {
        // Guards against repeated or simultaneous presses, so only the first accepted press runs
        // the action and the callback.
        if (!m_activated)
        {
            if (m_triggerdAction != null)
            {
                m_triggerdAction.Activate(null);
            }

            if (m_onActivated != null)
            {
                m_onActivated(playerIndex);
            }

            // This is set after the action and the callback have run.
            m_activated = true;
        }
    }

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(m_activated);
        }
        else
        {
            m_activated = (bool)stream.ReceiveNext();
        }
    }
}

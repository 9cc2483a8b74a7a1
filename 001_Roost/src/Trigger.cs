using Roost;
using UnityEngine;

/// <summary>
/// A level volume that sets its action off once, when a subclass decides it is triggered. Every
/// client tracks the trigger; only the server runs the action.
/// </summary>
public abstract class Trigger : MonoBehaviour
{
  [SerializeField]
  private TriggeredAction m_triggeredAction;

  private bool m_activated;

  public bool Activated { get { return m_activated; } }

  protected void ActivateTrigger()
  {
    if (m_activated)
    {
      return;
    }

    m_activated = true;
    if (m_triggeredAction != null && ConnectionManager.Instance.IsServer)
    {
      m_triggeredAction.Activate(null);
    }
  }
}

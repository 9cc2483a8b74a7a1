using UnityEngine;

/// <summary>
/// One step of a level's script, run on the server. It is activated once (later activations are
/// ignored), does its work in OnActivated and calls Complete when done, which activates the actions
/// that follow it. A clone made by CloneAndActivate runs the same step again and is removed once
/// complete.
/// </summary>
public abstract class TriggeredAction : MonoBehaviour
{
  [SerializeField, Tooltip("Activated when this action completes.")]
  private TriggeredAction[] m_onComplete = new TriggeredAction[0];

  private bool m_activated;
  private bool m_complete;
  private bool m_isClone;

  /// <summary>
  /// The player who set this action off; null when the level did.
  /// </summary>
  public PlayerCharacter Activator { get; private set; }

  public void Activate(PlayerCharacter activator)
  {
    if (m_activated)
    {
      return;
    }

    m_activated = true;
    Activator = activator;
    OnActivated();
  }

  protected abstract void OnActivated();

  public void Complete()
  {
    if (m_complete)
    {
      return;
    }

    m_complete = true;
    foreach (TriggeredAction next in m_onComplete)
    {
      if (next != null)
      {
        next.Activate(Activator);
      }
    }

    if (m_isClone)
    {
      Destroy(gameObject);
    }
  }

  public bool IsComplete()
  {
    return m_complete;
  }

  public TriggeredAction CloneAndActivate()
  {
    TriggeredAction clone = Instantiate(this);
    clone.m_isClone = true;
    clone.Activate(null);
    return clone;
  }
}

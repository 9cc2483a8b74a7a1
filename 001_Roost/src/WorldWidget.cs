/*
 * Keeps a world-space UI element at a target's position and fades it based on distance to the
 * local player. Initialize must supply the target before the first Update, because a missing or
 * destroyed target makes Update destroy the widget. Subclasses can override ShowWidget to force a
 * fade-out.
 */
using UnityEngine;
using Roost;
using Debug = Roost.Debug;
using UnityEngine.UI;

public class WorldWidget : MonoBehaviour
{
    // Editor

    [SerializeField] protected CanvasGroup m_canvasGroup;
    [SerializeField] private Text m_text;
    [SerializeField] private float m_fadeDistance = 40f;
    // Editor

    private Transform m_target; 





    // Public Properties
    // --------------------------------------------------

    public Text TextWidget { get { return m_text; } }

    // Some widgets should only be shown in certain conditions (Like EnemyHealthBar)
    protected virtual bool ShowWidget { get { return true; } }





    // Public Functions
    // --------------------------------------------------

    public virtual void Initialize(Transform target)
    {
        Debug.Assert(m_canvasGroup != null);

        m_target = target;
    }




    // MonoBehaviour Functions
    // --------------------------------------------------

    protected virtual void Update()
    {
        if (m_target == null)
        {
            Destroy(this.gameObject);
            m_target = null;
        }
        else
        {
            // With no local player the distance is float.MaxValue, so the widget fades out.
            float distFromPlayer = GameManager.Instance.LocalPlayer != null ? Vector3.Distance(m_target.position, GameManager.Instance.LocalPlayer.transform.position) : float.MaxValue;

            float sign = ((distFromPlayer < m_fadeDistance) && ShowWidget) ? 1f : -1f;
            float speed = 5.0f;
            // Alpha moves 5 per second toward 1 while the player is near and ShowWidget is true,
            // and toward 0 otherwise, so a full fade takes 0.2 s.
            m_canvasGroup.alpha = Mathf.Clamp(m_canvasGroup.alpha + (speed * sign * Time.deltaTime), 0f, 1f);

            transform.position = m_target.position;
        }
    }
}

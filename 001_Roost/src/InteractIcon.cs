/*
 * Floats an info label over the interact target and follows its pivot on screen each frame. It
 * fades in while a target is set and fades out after the target is cleared.
 */
using UnityEngine;
using UnityEngine.UI;


public class InteractIcon : MonoBehaviour
{
    public Interact targetInteract { get; set; }

    [SerializeField]
    private RectTransform m_rectTransform;
    [SerializeField]
    private CanvasGroup m_canvasGroup;
    [SerializeField]
    private Text m_infoUI;

    private void Update()
    {
        if (targetInteract != null)
        {
            Vector3 screenPosition = Camera.main.WorldToScreenPoint(targetInteract.GetPivot().position);
            // Screen pixels are shifted by the root's position and divided by its scale to get
            // canvas units: with the root at the origin scaled 2, screen x 800 becomes 400.
            screenPosition -= this.transform.root.position;
            screenPosition.x /= this.transform.root.localScale.x;
            screenPosition.y /= this.transform.root.localScale.y;
            m_rectTransform.anchoredPosition = screenPosition;

            m_infoUI.text = targetInteract.GetInfoText();

            if (m_canvasGroup.alpha < 1)
            {
                // At 5 per second, a full fade takes about 0.2 seconds.
                m_canvasGroup.alpha += 5 * Time.deltaTime;
            }
        }
        else if (m_canvasGroup.alpha > 0)
        {
            m_canvasGroup.alpha -= 5 * Time.deltaTime;
        }
    }
}

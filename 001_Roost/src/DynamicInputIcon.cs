/*
 * Keeps an Image's sprite equal to the icon the player input reports for one serialized binding.
 * It refreshes on enable and every frame, so the icon follows any change in what
 * GetSpriteForBinding returns.
 */
using UnityEngine;
using UnityEngine.UI;
using Roost;


public class DynamicInputIcon : MonoBehaviour
{
    [SerializeField]
    private InputBinding m_inputBinding;

    private Image m_image;

    private void Awake()
    {
        m_image = GetComponent<Image>();
    }

    private void OnEnable()
    {
        UpdateImage();
    }

    private void Update()
    {
        UpdateImage();
    }

    private void UpdateImage()
    {
        if (m_inputBinding != null && m_image != null)
        {
            Sprite icon = ApplicationManager.Instance.PlayerInput.GetSpriteForBinding(m_inputBinding);

            // Assigns only when the sprite differs, so an unchanged icon is not set again every
            // frame.
            if (icon != m_image.sprite)
            {
                m_image.sprite = icon;
            }
        }
    }
}

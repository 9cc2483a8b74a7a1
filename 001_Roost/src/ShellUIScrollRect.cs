/*
 * A ScrollRect that ignores dragging and instead scrolls itself to keep the selected child in
 * view. Each frame, when the selected object is inside this rect, the vertical position moves
 * toward a value that brings the selection into view. Each change of selection starts a fresh
 * 0.1-second timer, and this scrolling runs only until that timer elapses.
 */
using Roost;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShellUIScrollRect : ScrollRect
{
    /// <summary>
    /// The empty drag handlers turn off pointer dragging of the content.
    /// </summary>
    public override void OnBeginDrag(PointerEventData eventData)
    {

    }

    public override void OnDrag(PointerEventData eventData)
    {

    }

    public override void OnEndDrag(PointerEventData eventData)
    {

    }

    public void Update()
    {
        GameObject selectedGameObject = null;
        if (EventSystem.current != null)
        {
            selectedGameObject = EventSystem.current.currentSelectedGameObject;
        }
        if (selectedGameObject != null && selectedGameObject.transform.IsChildOf(this.transform))
        {
            if (m_timer == null || !m_timer.HasElapsed)
            {
                RectTransform scrollRectTransform = GetComponent<RectTransform>();
                RectTransform selectedRectTransform = selectedGameObject.GetComponent<RectTransform>();
                // Heights are measured from the content's top in scroll units: positionMax is the
                // scrollable range and scrollRectScroll is the current offset converted from
                // normalizedPosition. The visible window runs from the offset plus the selected
                // item's height up to the offset plus the viewport height.
                Vector3 relativePosition = scrollRectTransform.localPosition - selectedRectTransform.localPosition;

                float positionMax = content.rect.height - scrollRectTransform.rect.height;
                float selectedGameObjectRelativeHeight = content.rect.height - relativePosition.y;
                float scrollRectScroll = normalizedPosition.y * positionMax;
                float scrollRectMaxScroll = scrollRectScroll + scrollRectTransform.rect.height;
                float scrollRectMinScroll = scrollRectScroll + selectedRectTransform.rect.height;

                // A step of 2000 times deltaTime is above 1 at normal frame rates, and
                // Vector2.Lerp clamps it, so the position effectively jumps to the target; the x
                // position is set to 0.
                float lerpMagnitude = 2000.0f;

                if (selectedGameObjectRelativeHeight > scrollRectMaxScroll)
                {
                    float distanceFromScrollMax = selectedGameObjectRelativeHeight - scrollRectMaxScroll;
                    float negatedRaisedPosition = scrollRectScroll + distanceFromScrollMax;
                    float negatedVerticalPosition = negatedRaisedPosition / positionMax;
                    normalizedPosition = Vector2.Lerp(normalizedPosition, new Vector2(0.0f, negatedVerticalPosition), lerpMagnitude * Time.deltaTime);
                }
                else if (selectedGameObjectRelativeHeight < scrollRectMinScroll)
                {
                    float distanceFromScrollMin = selectedGameObjectRelativeHeight - scrollRectMinScroll;
                    float negatedLoweredPosition = scrollRectScroll + distanceFromScrollMin;
                    float negatedVerticalPosition = negatedLoweredPosition / positionMax;
                    normalizedPosition = Vector2.Lerp(normalizedPosition, new Vector2(0.0f, negatedVerticalPosition), lerpMagnitude * Time.deltaTime);
                }
            }
        }
        if (m_previouslySelectedGameObject != selectedGameObject)
        {
            m_previouslySelectedGameObject = selectedGameObject;
            m_timer = new Timer(0.1f);
        }
    }

    GameObject m_previouslySelectedGameObject;
    Timer m_timer;
}

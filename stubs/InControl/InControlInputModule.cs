// Stand-in for InControl's InControlInputModule: the EventSystem's input module driven by player actions. Each frame
// (EventSystem calls Process) MoveAction moves the selection to the nearest interactable Selectable in the pressed
// direction (again after 0.8 s held, then every 0.1 s); otherwise SubmitAction / CancelAction send submit / cancel to
// the selected object.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace InControl
{
    public class InControlInputModule : PointerInputModule
    {
        private const float kMoveThreshold = 0.5f;
        private const float kMoveRepeatFirstDuration = 0.8f;
        private const float kMoveRepeatDelayDuration = 0.1f;

        [field: NonSerialized]
        public PlayerAction SubmitAction { get; set; }
        [field: NonSerialized]
        public PlayerAction CancelAction { get; set; }
        [field: NonSerialized]
        public PlayerTwoAxisAction MoveAction { get; set; }

        [NonSerialized]
        private Vector2 m_moveDirection;
        [NonSerialized]
        private float m_moveRepeatTimer;

        public override void Process()
        {
            GameObject selected = eventSystem.currentSelectedGameObject;
            if (MoveAction != null && ShouldMove())
            {
                Navigate(selected);
            }
            else if (SubmitAction != null && SubmitAction.WasPressed)
            {
                ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.submitHandler);
            }
            else if (CancelAction != null && CancelAction.WasPressed)
            {
                ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.cancelHandler);
            }
        }

        // The dominant axis of MoveAction past the threshold; a move on a new direction, then repeats while held.
        private bool ShouldMove()
        {
            float x = MoveAction.X;
            float y = MoveAction.Y;
            Vector2 direction = Vector2.zero;
            if (Mathf.Max(Mathf.Abs(x), Mathf.Abs(y)) >= kMoveThreshold)
            {
                direction = Mathf.Abs(x) > Mathf.Abs(y) ? new Vector2(Mathf.Sign(x), 0f) : new Vector2(0f, Mathf.Sign(y));
            }
            if (direction != m_moveDirection)
            {
                m_moveDirection = direction;
                m_moveRepeatTimer = kMoveRepeatFirstDuration;
                return direction != Vector2.zero;
            }
            if (direction == Vector2.zero)
            {
                return false;
            }
            m_moveRepeatTimer -= Time.unscaledDeltaTime;
            if (m_moveRepeatTimer > 0f)
            {
                return false;
            }
            m_moveRepeatTimer += kMoveRepeatDelayDuration;
            return true;
        }

        // Scored as Unity's automatic navigation does: distance along the direction over squared distance.
        private void Navigate(GameObject selected)
        {
            if (selected == null)
            {
                return;
            }
            Vector3 from = selected.transform.position;
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable candidate in FindObjectsOfType<Selectable>())
            {
                if (candidate.gameObject == selected || !candidate.isActiveAndEnabled || !candidate.IsInteractable())
                {
                    continue;
                }
                Vector3 offset = candidate.transform.position - from;
                float along = offset.x * m_moveDirection.x + offset.y * m_moveDirection.y;
                if (along > 0f && along / offset.sqrMagnitude > bestScore)
                {
                    bestScore = along / offset.sqrMagnitude;
                    best = candidate;
                }
            }
            if (best != null)
            {
                eventSystem.SetSelectedGameObject(best.gameObject, GetBaseEventData());
            }
        }
    }
}

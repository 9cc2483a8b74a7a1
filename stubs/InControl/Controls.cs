// Stand-in for InControl's controls and player actions: OneAxisInputControl, TwoAxisInputControl, InputControl,
// PlayerAction, PlayerTwoAxisAction and PlayerActionSet. A control's value is read once per frame (memoised on
// Time.frameCount); InControlManager refreshes every action set each frame, so WasPressed and HasChanged compare
// with the previous frame. Actions read keys, mouse buttons and mouse movement from UnityEngine.Input and gamepad
// controls from InputManager.ActiveDevice.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    // A control's value, read once a frame; the previous frame's value is kept for WasPressed and HasChanged.
    public abstract class FrameValue<T>
    {
        private int m_frame = -1;
        protected T m_value;
        protected T m_lastValue;

        protected virtual T ReadValue()
        {
            return m_value;
        }

        internal void Refresh()
        {
            if (m_frame != Time.frameCount)
            {
                m_frame = Time.frameCount;
                m_lastValue = m_value;
                m_value = ReadValue();
            }
        }
    }

    public class OneAxisInputControl : FrameValue<float>
    {
        public float Value
        {
            get
            {
                Refresh();
                return m_value;
            }
        }

        public bool IsPressed
        {
            get { return Value != 0f; }
        }

        public bool WasPressed
        {
            get { return IsPressed && m_lastValue == 0f; }
        }

        public static implicit operator bool(OneAxisInputControl control)
        {
            return control.IsPressed;
        }
    }

    // A device's control; no gamepad driver exists here, so a device's controls stay at rest (0).
    public class InputControl : OneAxisInputControl
    {
    }

    public class TwoAxisInputControl : FrameValue<Vector2>
    {
        public float X
        {
            get
            {
                Refresh();
                return m_value.x;
            }
        }

        public float Y
        {
            get
            {
                Refresh();
                return m_value.y;
            }
        }

        public bool HasChanged
        {
            get
            {
                Refresh();
                return m_value.x != m_lastValue.x || m_value.y != m_lastValue.y;
            }
        }
    }

    public class PlayerAction : OneAxisInputControl
    {
        private readonly List<KeyCode[]> m_keyCombos = new List<KeyCode[]>();
        private readonly List<Mouse> m_mouseBindings = new List<Mouse>();
        private readonly List<InputControlType> m_deviceBindings = new List<InputControlType>();

        public string Name { get; private set; }

        internal PlayerAction(string name)
        {
            Name = name;
        }

        // A key combination: pressed while all of its keys are held.
        public void AddDefaultBinding(params Key[] keys)
        {
            KeyCode[] combo = new KeyCode[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                combo[i] = (KeyCode)(int)keys[i];
            }
            m_keyCombos.Add(combo);
        }

        public void AddDefaultBinding(Mouse control)
        {
            m_mouseBindings.Add(control);
        }

        public void AddDefaultBinding(InputControlType control)
        {
            m_deviceBindings.Add(control);
        }

        // The strongest of the bound sources; mouse movement is the unscaled axis delta.
        protected override float ReadValue()
        {
            float value = 0f;
            foreach (KeyCode[] combo in m_keyCombos)
            {
                bool held = combo.Length > 0;
                foreach (KeyCode key in combo)
                {
                    held &= Input.GetKey(key);
                }
                value = held ? Mathf.Max(value, 1f) : value;
            }
            foreach (Mouse control in m_mouseBindings)
            {
                value = Mathf.Max(value, ReadMouse(control));
            }
            foreach (InputControlType control in m_deviceBindings)
            {
                value = Mathf.Max(value, InputManager.ActiveDevice.GetControl(control).Value);
            }
            return value;
        }

        private static float ReadMouse(Mouse control)
        {
            switch (control)
            {
                case Mouse.LeftButton: return Input.GetMouseButton(0) ? 1f : 0f;
                case Mouse.RightButton: return Input.GetMouseButton(1) ? 1f : 0f;
                case Mouse.NegativeX: return Mathf.Max(0f, -Input.GetAxis("Mouse X"));
                case Mouse.PositiveX: return Mathf.Max(0f, Input.GetAxis("Mouse X"));
                case Mouse.NegativeY: return Mathf.Max(0f, -Input.GetAxis("Mouse Y"));
                default: return Mathf.Max(0f, Input.GetAxis("Mouse Y"));
            }
        }
    }

    // X = positive X action - negative X action, Y likewise; not clamped (the callers clamp the magnitude).
    public class PlayerTwoAxisAction : TwoAxisInputControl
    {
        private readonly PlayerAction m_negativeX, m_positiveX, m_negativeY, m_positiveY;

        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            m_negativeX = negativeX;
            m_positiveX = positiveX;
            m_negativeY = negativeY;
            m_positiveY = positiveY;
        }

        protected override Vector2 ReadValue()
        {
            return new Vector2(m_positiveX.Value - m_negativeX.Value, m_positiveY.Value - m_negativeY.Value);
        }
    }

    public abstract class PlayerActionSet
    {
        private readonly List<PlayerAction> m_actions = new List<PlayerAction>();
        private readonly List<PlayerTwoAxisAction> m_twoAxisActions = new List<PlayerTwoAxisAction>();

        protected PlayerActionSet()
        {
            InControlManager.Register(this);
        }

        protected PlayerAction CreatePlayerAction(string name)
        {
            PlayerAction action = new PlayerAction(name);
            m_actions.Add(action);
            return action;
        }

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
        {
            PlayerTwoAxisAction action = new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
            m_twoAxisActions.Add(action);
            return action;
        }

        internal void Refresh()
        {
            foreach (PlayerAction action in m_actions)
            {
                action.Refresh();
            }
            foreach (PlayerTwoAxisAction action in m_twoAxisActions)
            {
                action.Refresh();
            }
        }
    }
}

// Stand-in for InControl's InputManager, InputDevice and InControlManager. No gamepad driver exists here, so no device
// is ever attached: Devices is empty and ActiveDevice is the null device, whose controls stay at rest. InControlManager
// is the hidden DontDestroyOnLoad object whose Update refreshes every PlayerActionSet once per frame.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice("None");

        private readonly Dictionary<InputControlType, InputControl> m_controls = new Dictionary<InputControlType, InputControl>();

        public string Name { get; set; }
        public InputControl AnyButton { get; private set; }
        public TwoAxisInputControl LeftStick { get; private set; }
        public TwoAxisInputControl RightStick { get; private set; }

        public InputDevice(string name)
        {
            Name = name;
            AnyButton = new InputControl();
            LeftStick = new TwoAxisInputControl();
            RightStick = new TwoAxisInputControl();
        }

        public InputControl GetControl(InputControlType controlType)
        {
            InputControl control;
            if (!m_controls.TryGetValue(controlType, out control))
            {
                control = new InputControl();
                m_controls[controlType] = control;
            }
            return control;
        }
    }

    public static class InputManager
    {
        private static readonly List<InputDevice> s_devices = new List<InputDevice>();
        private static readonly ReadOnlyCollection<InputDevice> s_readOnlyDevices = s_devices.AsReadOnly();
        private static KeyCode[] s_keyboardKeys;

        public static event Action<InputDevice> OnDeviceAttached;
        public static event Action<InputDevice> OnDeviceDetached;

        public static ReadOnlyCollection<InputDevice> Devices
        {
            get { return s_readOnlyDevices; }
        }

        public static InputDevice ActiveDevice
        {
            get { return s_devices.Count > 0 ? s_devices[0] : InputDevice.Null; }
        }

        // True while any keyboard key (not a mouse or joystick button) is held.
        public static bool AnyKeyIsPressed
        {
            get
            {
                if (s_keyboardKeys == null)
                {
                    List<KeyCode> keys = new List<KeyCode>();
                    foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
                    {
                        if (key > KeyCode.None && key < KeyCode.Mouse0)
                        {
                            keys.Add(key);
                        }
                    }
                    s_keyboardKeys = keys.ToArray();
                }
                foreach (KeyCode key in s_keyboardKeys)
                {
                    if (Input.GetKey(key))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    public class InControlManager : MonoBehaviour
    {
        private static InControlManager s_instance;
        private static readonly List<PlayerActionSet> s_actionSets = new List<PlayerActionSet>();

        // After EngineHost.Reset the object is gone; the sets made before it belong to the old world and are dropped.
        internal static void Register(PlayerActionSet actionSet)
        {
            if (s_instance == null)
            {
                s_actionSets.Clear();
                s_instance = new GameObject("InControl").AddComponent<InControlManager>();
            }
            s_actionSets.Add(actionSet);
        }

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        private void Update()
        {
            foreach (PlayerActionSet actionSet in s_actionSets.ToArray())
            {
                actionSet.Refresh();
            }
        }
    }
}

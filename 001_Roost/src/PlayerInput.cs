/*
 * Wraps the InControl action set for one player, binding every game action to both keyboard/mouse
 * and gamepad controls. Update must run once per frame. It works out which kind of device was used
 * last, records whether any input happened, and raises event_OnInputMethodChanged when play moves
 * between gamepad and keyboard/mouse. The detected device type then picks which button sprite
 * GetSpriteForBinding returns.
 */
using UnityEngine;
using InControl;

public class PlayerInput : PlayerActionSet
{
    public enum InputDeviceType
    {
        KeyboardAndMouse,
        GamePad_XBox_Generic,
        Gamepad_XBox360,
        Gamepad_XBoxOne,
        Gamepad_PS_Generic,
        Gamepad_PS3,
        Gamepad_PS4,
        Gamepad_Generic
    }

    public PlayerAction Attack;
    public PlayerAction Shoot;
    public PlayerAction Jump;
    public PlayerAction Interact;
    public PlayerAction Dodge;

    public PlayerAction SpecialModifier;
    public PlayerAction Special1;
    public PlayerAction Special2;
    public PlayerAction Special3;

    public PlayerAction Menu;
    public PlayerAction ProgressionMenu;
    public PlayerAction MenuClose;
    public PlayerAction MenuConfirm;

    public PlayerAction Chat;

    public PlayerAction MoveLeft;
    public PlayerAction MoveRight;
    public PlayerAction MoveUp;
    public PlayerAction MoveDown;
    public PlayerTwoAxisAction Move;

    public PlayerAction MouseCameraLeft;
    public PlayerAction MouseCameraRight;
    public PlayerAction MouseCameraUp;
    public PlayerAction MouseCameraDown;
    public PlayerTwoAxisAction MouseCamera;
    public PlayerAction MouseCameraLockToggle;

    public PlayerAction AnalogCameraLeft;
    public PlayerAction AnalogCameraRight;
    public PlayerAction AnalogCameraUp;
    public PlayerAction AnalogCameraDown;
    public PlayerTwoAxisAction AnalogCamera;

    public delegate void OnInputMethodChanged();
    public event OnInputMethodChanged event_OnInputMethodChanged;

    /// <summary>
    /// Compared in each Update, so switching to another gamepad counts as input even when no button
    /// is pressed.
    /// </summary>
    private InputDevice m_previousActiveDevice;
    /// <summary>
    /// Set by the detach handler and cleared at the end of every Update, so it lasts for one frame
    /// check only.
    /// </summary>
    private bool m_deviceDisconnected;

    /// <summary>
    /// Defaults to KeyboardAndMouse, the enum's first value, until Update detects otherwise.
    /// </summary>
    private InputDeviceType m_inputDeviceType;

    /// <summary>
    /// Starts at the origin, so the first Update counts the mouse as moved unless the cursor is at
    /// the origin.
    /// </summary>
    private Vector3 m_previousMousePosition = Vector2.zero;
    /// <summary>
    /// Reads true before the first Update; after that it reflects only the latest frame.
    /// </summary>
    private bool m_anyInputDetected = true;

    public bool IsUsingKeyboardAndMouse { get { return m_inputDeviceType == InputDeviceType.KeyboardAndMouse; } }
    public bool IsUsingGamepad { get { return !IsUsingKeyboardAndMouse; } }
    public bool AnyInputDetected { get { return m_anyInputDetected; } }
    /// <summary>
    /// Compares against the position saved at the end of the previous Update.
    /// </summary>
    public bool DidMouseMove { get { return (Input.mousePosition - m_previousMousePosition).sqrMagnitude > 0.0f; } }

    /// <summary>
    /// Each action pairs keyboard or mouse bindings with gamepad bindings. Menu and ProgressionMenu
    /// list several gamepad controls so that one works on each controller layout.
    /// </summary>
    public PlayerInput() : base()
    {
        Attack = CreatePlayerAction("Attack");
        Attack.AddDefaultBinding(Mouse.LeftButton);
        Attack.AddDefaultBinding(InputControlType.Action3);

        Shoot = CreatePlayerAction("Shoot");
        Shoot.AddDefaultBinding(Mouse.RightButton);
        Shoot.AddDefaultBinding(InputControlType.Action4);

        Jump = CreatePlayerAction("Jump");
        Jump.AddDefaultBinding(Key.Space);
        Jump.AddDefaultBinding(InputControlType.Action1);

        Interact = CreatePlayerAction("Interact");
        Interact.AddDefaultBinding(Key.E);
        Interact.AddDefaultBinding(InputControlType.Action2);

        Dodge = CreatePlayerAction("Dodge");
        Dodge.AddDefaultBinding(Key.LeftShift);
        Dodge.AddDefaultBinding(InputControlType.LeftBumper);

        SpecialModifier = CreatePlayerAction("SpecialModifier");
        SpecialModifier.AddDefaultBinding(InputControlType.RightTrigger);

        Special1 = CreatePlayerAction("Special1");
        Special1.AddDefaultBinding(Key.Key1);

        Special2 = CreatePlayerAction("Special2");
        Special2.AddDefaultBinding(Key.Key2);

        Special3 = CreatePlayerAction("Special3");
        Special3.AddDefaultBinding(Key.Key3);

        Menu = CreatePlayerAction("Menu");
        Menu.AddDefaultBinding(Key.Escape);
        Menu.AddDefaultBinding(InputControlType.Start);
        Menu.AddDefaultBinding(InputControlType.Menu);
        Menu.AddDefaultBinding(InputControlType.Options);

        ProgressionMenu = CreatePlayerAction("ProgressionMenu");
        ProgressionMenu.AddDefaultBinding(Key.C);
        ProgressionMenu.AddDefaultBinding(Key.Tab);
        ProgressionMenu.AddDefaultBinding(InputControlType.Back);
        ProgressionMenu.AddDefaultBinding(InputControlType.Select);
        ProgressionMenu.AddDefaultBinding(InputControlType.View);
        ProgressionMenu.AddDefaultBinding(InputControlType.TouchPadTap);

        MenuClose = CreatePlayerAction("MenuClose");
        MenuClose.AddDefaultBinding(Key.Escape);
        MenuClose.AddDefaultBinding(InputControlType.Action2);

        MenuConfirm = CreatePlayerAction("MenuConfirm");
        MenuConfirm.AddDefaultBinding(Key.Return);
        MenuConfirm.AddDefaultBinding(Mouse.LeftButton);
        MenuConfirm.AddDefaultBinding(InputControlType.Action1);

        Chat = CreatePlayerAction("Chat");
        Chat.AddDefaultBinding(Key.T);

        MoveLeft = CreatePlayerAction("MoveLeft");
        MoveLeft.AddDefaultBinding(Key.A);
        MoveLeft.AddDefaultBinding(InputControlType.LeftStickLeft);

        MoveRight = CreatePlayerAction("MoveRight");
        MoveRight.AddDefaultBinding(Key.D);
        MoveRight.AddDefaultBinding(InputControlType.LeftStickRight);

        MoveUp = CreatePlayerAction("MoveUp");
        MoveUp.AddDefaultBinding(Key.W);
        MoveUp.AddDefaultBinding(InputControlType.LeftStickUp);

        MoveDown = CreatePlayerAction("MoveDown");
        MoveDown.AddDefaultBinding(Key.S);
        MoveDown.AddDefaultBinding(InputControlType.LeftStickDown);

        // The arguments run negative X, positive X, negative Y, positive Y, which is why Down
        // comes before Up.
        Move = CreateTwoAxisPlayerAction(MoveLeft, MoveRight, MoveDown, MoveUp);

        MouseCameraLeft = CreatePlayerAction("MouseCameraLeft");
        MouseCameraLeft.AddDefaultBinding(Mouse.NegativeX);

        MouseCameraRight = CreatePlayerAction("MouseCameraRight");
        MouseCameraRight.AddDefaultBinding(Mouse.PositiveX);

        MouseCameraUp = CreatePlayerAction("MouseCameraUp");
        MouseCameraUp.AddDefaultBinding(Mouse.PositiveY);

        MouseCameraDown = CreatePlayerAction("MouseCameraDown");
        MouseCameraDown.AddDefaultBinding(Mouse.NegativeY);

        MouseCamera = CreateTwoAxisPlayerAction(MouseCameraLeft, MouseCameraRight, MouseCameraDown, MouseCameraUp);

        MouseCameraLockToggle = CreatePlayerAction("MouseCameraLockToggle");
        MouseCameraLockToggle.AddDefaultBinding(Key.LeftControl);

        AnalogCameraLeft = CreatePlayerAction("AnalogCameraLeft");
        AnalogCameraLeft.AddDefaultBinding(InputControlType.RightStickLeft);

        AnalogCameraRight = CreatePlayerAction("AnalogCameraRight");
        AnalogCameraRight.AddDefaultBinding(InputControlType.RightStickRight);

        AnalogCameraUp = CreatePlayerAction("AnalogCameraUp");
        AnalogCameraUp.AddDefaultBinding(InputControlType.RightStickUp);

        AnalogCameraDown = CreatePlayerAction("AnalogCameraDown");
        AnalogCameraDown.AddDefaultBinding(InputControlType.RightStickDown);

        AnalogCamera = CreateTwoAxisPlayerAction(AnalogCameraLeft, AnalogCameraRight, AnalogCameraDown, AnalogCameraUp);

        // These are static InputManager events, so the handlers stay registered while InputManager
        // holds them.
        InputManager.OnDeviceAttached += OnDeviceAttached;
        InputManager.OnDeviceDetached += OnDeviceDetached;
    }

    /// <summary>
    /// Gamepad specials reuse the face-button actions; any index outside 0 to 2 falls back to Jump.
    /// </summary>
    public PlayerAction GetGamepadSpecialButton(int index)
    {
        switch (index)
        {
            case 0:
                return Jump;
            case 1:
                return Attack;
            case 2:
                return Shoot;
            default:
                return Jump;
        }
    }

    /// <summary>
    /// Any index outside 0 to 2 falls back to Special1.
    /// </summary>
    public PlayerAction GetKeyboardSpecialButton(int index)
    {
        switch (index)
        {
            case 0:
                return Special1;
            case 1:
                return Special2;
            case 2:
                return Special3;
            default:
                return Special1;
        }
    }

    public void Update()
    {
        // Reset every frame, so it reports only this frame's input.
        m_anyInputDetected = false;

        // Captured before any detection, so the event below fires only when the category actually
        // flips.
        bool wasUsingGamepad = IsUsingGamepad;

        // Force KBM if we were using a GamePad and we unplugged it.
        if (m_deviceDisconnected && InputManager.Devices.Count == 0)
        {
            // Applies only when the detach left no devices at all; otherwise the current type is
            // kept.
            m_inputDeviceType = InputDeviceType.KeyboardAndMouse;
        }

        // Check for GamePad input; always take precedence over KBM
        if (InputManager.ActiveDevice.AnyButton
            || InputManager.ActiveDevice.LeftStick.HasChanged
            || InputManager.ActiveDevice.RightStick.HasChanged
            || InputManager.ActiveDevice != m_previousActiveDevice)
        {
            m_anyInputDetected = true;

            // Exact names map to specific controller types; any other name goes to substring
            // matching in GetBestInputDeviceType.
            switch (InputManager.ActiveDevice.Name)
            {
                case "XBox 360 Controller":
                    m_inputDeviceType = InputDeviceType.Gamepad_XBox360;
                    break;
                case "XBox One Controller":
                    m_inputDeviceType = InputDeviceType.Gamepad_XBoxOne;
                    break;
                case "PlayStation 3 Controller":
                    m_inputDeviceType = InputDeviceType.Gamepad_PS3;
                    break;
                case "PlayStation 4 Controller":
                    m_inputDeviceType = InputDeviceType.Gamepad_PS4;
                    break;
                default:
                    m_inputDeviceType = GetBestInputDeviceType();
                    break;
            }
        }

        // Check for KBM input
        if (InputManager.AnyKeyIsPressed || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            // This runs after the gamepad check, so in a frame with both kinds of input
            // KeyboardAndMouse is the type left set.
            m_anyInputDetected = true;
            m_inputDeviceType = InputDeviceType.KeyboardAndMouse;
        }

        m_deviceDisconnected = false;

        // Invoke OnInputMethodChanged when changing between GamePad and KBM
        if (IsUsingGamepad != wasUsingGamepad && event_OnInputMethodChanged != null)
        {
            // Switching between two gamepad types, for example XBox 360 to PS4, does not raise
            // this event.
            event_OnInputMethodChanged();
        }

        m_previousActiveDevice = InputManager.ActiveDevice;

        // Mouse movement marks input as detected but does not change the device type.
        if (DidMouseMove)
        {
            m_anyInputDetected = true;
        }

        // Saved after DidMouseMove has been read, so the next frame compares against this one.
        m_previousMousePosition = Input.mousePosition;
    }

    /// <summary>
    /// Generic XBox and generic PlayStation pads share the 360 and PS3 sprites, and anything
    /// unmatched uses the generic gamepad sprite.
    /// </summary>
    public Sprite GetSpriteForBinding(InputBinding binding)
    {
        Roost.Debug.Assert(binding != null);

        switch (m_inputDeviceType)
        {
            case InputDeviceType.KeyboardAndMouse:
                return binding.KeyboardAndMouse;
            case InputDeviceType.Gamepad_XBoxOne:
                return binding.Gamepad_XBoxOne;
            case InputDeviceType.GamePad_XBox_Generic:
            case InputDeviceType.Gamepad_XBox360:
                return binding.Gamepad_XBox360;
            case InputDeviceType.Gamepad_PS4:
                return binding.Gamepad_Playstation4;
            case InputDeviceType.Gamepad_PS_Generic:
            case InputDeviceType.Gamepad_PS3:
                return binding.Gamepad_Playstation3;
            case InputDeviceType.Gamepad_Generic:
            default:
                return binding.Gamepad_Generic;
        }
    }

    /// <summary>
    /// Only logs the name. Device type changes come from input seen in Update, not from attaching.
    /// </summary>
    private void OnDeviceAttached(InputDevice device)
    {
        Debug.Log(device.Name);
    }

    /// <summary>
    /// Only raises the flag; Update decides whether to fall back to keyboard and mouse.
    /// </summary>
    private void OnDeviceDetached(InputDevice device)
    {
        m_deviceDisconnected = true;
    }

    private InputDeviceType GetBestInputDeviceType()
    {
        // Lowercased, so for example "Xbox Wireless Pad" matches "xbox" and maps to
        // GamePad_XBox_Generic.
        string inputDeviceName = InputManager.ActiveDevice.Name.ToLower();

        if (inputDeviceName.Contains("xbox"))
        {
            return InputDeviceType.GamePad_XBox_Generic;
        }
        else if (inputDeviceName.Contains("playstation"))
        {
            return InputDeviceType.Gamepad_PS_Generic;
        }

        return InputDeviceType.Gamepad_Generic;
    }
}

// Stand-in for InControl's Key, Mouse and InputControlType enums, limited to the values the game binds. Key values
// are Unity's KeyCode numbers, so a key binding reads UnityEngine.Input directly.
using UnityEngine;

namespace InControl
{
    /// <summary>
    /// None of these enums has a None member as InControl's do, so a default Key, Mouse or
    /// InputControlType here is A, LeftButton or LeftStickUp.
    /// </summary>
    public enum Key
    {
        A = (int)KeyCode.A,
        C = (int)KeyCode.C,
        D = (int)KeyCode.D,
        E = (int)KeyCode.E,
        S = (int)KeyCode.S,
        T = (int)KeyCode.T,
        W = (int)KeyCode.W,
        Key1 = (int)KeyCode.Alpha1,
        Key2 = (int)KeyCode.Alpha2,
        Key3 = (int)KeyCode.Alpha3,
        Space = (int)KeyCode.Space,
        Return = (int)KeyCode.Return,
        Escape = (int)KeyCode.Escape,
        Tab = (int)KeyCode.Tab,
        LeftShift = (int)KeyCode.LeftShift,
        LeftControl = (int)KeyCode.LeftControl,
        UpArrow = (int)KeyCode.UpArrow,
        DownArrow = (int)KeyCode.DownArrow,
        LeftArrow = (int)KeyCode.LeftArrow,
        RightArrow = (int)KeyCode.RightArrow,
    }

    public enum Mouse
    {
        LeftButton,
        RightButton,
        NegativeX,
        PositiveX,
        NegativeY,
        PositiveY,
    }

    public enum InputControlType
    {
        LeftStickUp,
        LeftStickDown,
        LeftStickLeft,
        LeftStickRight,
        RightStickUp,
        RightStickDown,
        RightStickLeft,
        RightStickRight,
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        Action1,
        Action2,
        Action3,
        Action4,
        LeftBumper,
        RightTrigger,
        Back,
        Start,
        Select,
        Menu,
        Options,
        View,
        TouchPadTap,
    }
}

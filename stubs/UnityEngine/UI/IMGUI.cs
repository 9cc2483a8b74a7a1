// Stand-in for Unity's immediate-mode GUI (GUI, GUISkin, GUIStyle) and the assets it uses (Font, FontStyle, Texture,
// Texture2D, Sprite). Nothing is drawn: each OnGUI pass records the controls drawn (kind, rect, text, value), and a
// control returns the input the host queued for it through UIHost (a click, a text, a slider value, a toggle state).
// Queued input applies to the next pass only. The pass runs on EngineHost.OnGUIPass, hooked when this assembly loads.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic,
    }

    public class Texture : Object
    {
        int m_Width;
        int m_Height;

        public virtual int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }
    }

    public class Texture2D : Texture { }

    public class Sprite : Object { }

    public class Font : Object
    {
        // Fonts import as dynamic by default: glyphs are rasterised on request.
        bool m_Dynamic = true;

        public bool dynamic
        {
            get { return m_Dynamic; }
        }

        // Glyph rasterising only serves drawing, which this stand-in does not do.
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
    }

    [Serializable]
    public class GUIStyle
    {
        Font m_Font;
        int m_FontSize;
        FontStyle m_FontStyle;

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public FontStyle fontStyle
        {
            get { return m_FontStyle; }
            set { m_FontStyle = value; }
        }
    }

    public class GUISkin : ScriptableObject
    {
        public Font font { get; set; }
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle textArea { get; set; } = new GUIStyle();
        public GUIStyle textField { get; set; } = new GUIStyle();
        public GUIStyle toggle { get; set; } = new GUIStyle();
    }

    public enum GUIControlKind
    {
        Button,
        Label,
        TextField,
        Toggle,
        Slider,
    }

    // One control drawn in an OnGUI pass; Value is what the control returned (clicked, text, state, slider value).
    public sealed class GUIControl
    {
        public GUIControlKind Kind { get; internal set; }
        public Rect Rect { get; internal set; }
        public string Text { get; internal set; }
        public object Value { get; internal set; }

        public override string ToString()
        {
            return Kind + " \"" + Text + "\"" + (Value != null ? " = " + Value : string.Empty);
        }
    }

    // Input the host queued for the next pass: a control at Index, or one whose text (or the text of the Label drawn
    // just before it) contains Label as whole words.
    internal sealed class GUIRequest
    {
        public int Index = -1;
        public string Label;
        public GUIControlKind[] Kinds;
        public object Value;

        public bool Matches(List<GUIControl> controls, int index)
        {
            GUIControl control = controls[index];
            if (Array.IndexOf(Kinds, control.Kind) < 0)
            {
                return false;
            }
            if (Label == null)
            {
                return index == Index;
            }
            GUIControl previous = index > 0 ? controls[index - 1] : null;
            return Names(control.Text) || (previous != null && previous.Kind == GUIControlKind.Label && Names(previous.Text));
        }

        // Label occurs in text as whole words, so decorations such as "> Cheats" or "Speed= 0.50" still match.
        bool Names(string text)
        {
            if (Label.Length == 0)
            {
                return text == string.Empty;
            }
            for (int at = text == null ? -1 : text.IndexOf(Label, StringComparison.Ordinal); at >= 0; at = text.IndexOf(Label, at + 1, StringComparison.Ordinal))
            {
                int end = at + Label.Length;
                if ((at == 0 || !char.IsLetterOrDigit(text[at - 1])) && (end == text.Length || !char.IsLetterOrDigit(text[end])))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public static class GUI
    {
        static GUISkin s_Skin;
        static GUISkin s_DefaultSkin;
        static List<GUIControl> s_Recording = new List<GUIControl>();
        static List<GUIControl> s_Last = new List<GUIControl>();
        static readonly List<GUIRequest> s_Pending = new List<GUIRequest>();

        public static bool changed { get; set; }
        public static Color color { get; set; } = Color.white;

        public static GUISkin skin
        {
            get
            {
                if (s_Skin != null)
                {
                    return s_Skin;
                }
                if (s_DefaultSkin == null)
                {
                    s_DefaultSkin = ScriptableObject.CreateInstance<GUISkin>();
                }
                return s_DefaultSkin;
            }
            set { s_Skin = value; }
        }

        internal static List<GUIControl> LastControls
        {
            get { return s_Last; }
        }

        // Queues the request for the next pass; true if the last pass had a control it matches.
        internal static bool Queue(GUIRequest request)
        {
            s_Pending.Add(request);
            for (int i = 0; i < s_Last.Count; i++)
            {
                if (request.Matches(s_Last, i))
                {
                    return true;
                }
            }
            return false;
        }

        // GUI state starts fresh each pass, as Unity resets it before OnGUI.
        static void RunPass()
        {
            s_Recording = new List<GUIControl>();
            changed = false;
            color = Color.white;
            s_Skin = null;
            try
            {
                EngineHost.SendToEnabled("OnGUI");
            }
            finally
            {
                s_Last = s_Recording;
                s_Pending.Clear();
            }
        }

#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void HookPass()
        {
            EngineHost.OnGUIPass += RunPass;
        }
#pragma warning restore CA2255

        static GUIRequest Draw(GUIControlKind kind, Rect position, string text, object value)
        {
            s_Recording.Add(new GUIControl { Kind = kind, Rect = position, Text = text, Value = value });
            foreach (GUIRequest request in s_Pending)
            {
                if (request.Matches(s_Recording, s_Recording.Count - 1))
                {
                    s_Pending.Remove(request);
                    return request;
                }
            }
            return null;
        }

        static T Result<T>(T value, T previous)
        {
            s_Recording[s_Recording.Count - 1].Value = value;
            if (!EqualityComparer<T>.Default.Equals(value, previous))
            {
                changed = true;
            }
            return value;
        }

        public static bool Button(Rect position, string text)
        {
            return Result(Draw(GUIControlKind.Button, position, text, false) != null, false);
        }

        public static bool Button(Rect position, Texture image)
        {
            return Button(position, image != null ? image.name : string.Empty);
        }

        public static void Label(Rect position, string text)
        {
            Draw(GUIControlKind.Label, position, text, null);
        }

        public static string TextField(Rect position, string text)
        {
            GUIRequest request = Draw(GUIControlKind.TextField, position, text, text);
            return Result(request != null ? (string)request.Value : text, text);
        }

        // A click flips the toggle; a set request gives it that state.
        public static bool Toggle(Rect position, bool value, string text)
        {
            GUIRequest request = Draw(GUIControlKind.Toggle, position, text, value);
            bool result = request == null ? value : request.Value == null ? !value : (bool)request.Value;
            return Result(result, value);
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            GUIRequest request = Draw(GUIControlKind.Slider, position, null, value);
            float result = request == null ? value : Math.Clamp((float)request.Value, Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue));
            return Result(result, value);
        }
    }
}

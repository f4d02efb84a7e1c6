// Stand-in for the Unity engine's immediate-mode GUI and input (UnityEngine). Nothing is
// drawn: each control drawn in the last OnGUI pass is recorded in GUI.Drawn, in order, with
// its text and value. Stand-in only, for a caller acting as the user before the next pass:
//   GUI.Click(text)           clicks the button with that text;
//   GUI.Enter(label, value)   gives a value to the first control after the label drawn
//                             with that text (a slider's float, a toggle's bool, text typed
//                             into a field, a toolbar's index); GUI.Enter(index, value) by order;
//   Input.PressKey(key)       makes Input.GetKeyDown(key) true in the next frame.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum KeyCode { None, F8, F9 }
    public enum CursorLockMode { None, Locked, Confined }

    public sealed class GUILayoutOption { }

    public sealed class GUIControl
    {
        public string Kind, Text, Label;
        public object Value;
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static readonly List<GUIControl> Drawn = new List<GUIControl>();
        static readonly Dictionary<int, object> s_input = new Dictionary<int, object>();
        static string s_lastLabel;

        /// <summary>
        /// Empty here; in Unity the user can drag the window by it, but in this stub a window never
        /// moves.
        /// </summary>
        public static void DragWindow() { }

        public static void Click(string text)
        {
            int i = Drawn.FindIndex(c => c.Kind == "Button" && c.Text == text);
            if (i < 0) throw new ArgumentException("no button " + text);
            s_input[i] = true;
        }

        public static void Enter(string label, object value)
        {
            int i = Drawn.FindIndex(c => c.Kind != "Label" && c.Label == label);
            if (i < 0) throw new ArgumentException("no control after " + label);
            s_input[i] = value;
        }

        public static void Enter(int index, object value) { s_input[index] = value; }

        internal static void BeginPass()
        {
            Drawn.Clear();
            s_lastLabel = null;
        }

        internal static void Clear()
        {
            BeginPass();
            s_input.Clear();
            GUIUtility.systemCopyBuffer = "";
        }

        internal static T Control<T>(string kind, string text, T value)
        {
            if (kind == "Label") s_lastLabel = text;
            else if (s_input.TryGetValue(Drawn.Count, out object v)) { value = (T)v; s_input.Remove(Drawn.Count); }
            Drawn.Add(new GUIControl { Kind = kind, Text = text, Label = kind == "Label" ? null : s_lastLabel, Value = value });
            return value;
        }
    }

    public static class GUILayout
    {
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text)
        {
            GUI.Control("Window", text, id);
            func(id);
            // The rect comes back unchanged, where Unity returns the window's laid-out and
            // possibly dragged rect.
            return screenRect;
        }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void FlexibleSpace() { }
        /// <summary>
        /// Returned unchanged, since nothing scrolls here; Unity returns the position after the
        /// user's scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Control("Label", text, text); }
        public static bool Button(string text) { return GUI.Control("Button", text, false); }
        public static bool Toggle(bool value, string text) { return GUI.Control("Toggle", text, value); }
        public static int Toolbar(int selected, string[] texts) { return GUI.Control("Toolbar", string.Join("|", texts), selected); }

        public static float HorizontalSlider(float value, float leftValue, float rightValue)
        {
            return Mathf.Clamp(GUI.Control("Slider", null, value), leftValue, rightValue);
        }

        // Typing stops at maxLength characters.
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            string typed = GUI.Control("TextField", null, text);
            return typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
        }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer = "";
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c)
        {
            return Byte(c.r) + Byte(c.g) + Byte(c.b);
        }

        static string Byte(float v) { return ((int)Math.Round(Mathf.Clamp01(v) * 255f)).ToString("X2"); }

        // "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA", as the engine reads them.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            // Unity also parses a few colour names given without '#', such as red; this stub
            // returns false for any string that does not start with '#'.
            if (htmlString == null || !htmlString.StartsWith("#")) return false;
            string hex = htmlString.Substring(1);
            int width = hex.Length == 3 || hex.Length == 4 ? 1 : hex.Length == 6 || hex.Length == 8 ? 2 : 0;
            if (width == 0) return false;
            float[] ch = { 0f, 0f, 0f, 1f };
            for (int i = 0; i * width < hex.Length; i++)
            {
                string digits = width == 1 ? new string(hex[i], 2) : hex.Substring(i * 2, 2);
                if (!int.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int b)) return false;
                ch[i] = b / 255f;
            }
            color = new Color(ch[0], ch[1], ch[2], ch[3]);
            return true;
        }
    }

    public static class Input
    {
        static HashSet<KeyCode> s_pressed = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }

        public static void PressKey(KeyCode key) { s_pressed.Add(key); }

        internal static void BeginFrame()
        {
            s_down = s_pressed;
            s_pressed = new HashSet<KeyCode>();
        }

        internal static void Clear() { s_pressed.Clear(); s_down.Clear(); }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed value here, where Unity reports the real screen height.
        /// </summary>
        public static int height = 1080;
    }
}

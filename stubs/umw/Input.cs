// Stand-in for the umw engine, not the engine: keys, key and mouse states.
namespace umw
{
    /// <summary>Keys, numbered by keyboard scan code (so a value fits in a byte; 15 is Tab).
    /// Names the code spells several ways share one value.</summary>
    public enum KeyCode
    {
        NULL = 0, None = 0,
        ESC = 0x01,
        Num1 = 0x02, Num2 = 0x03, Num3 = 0x04, Num4 = 0x05, Num5 = 0x06,
        Num6 = 0x07, Num7 = 0x08, Num8 = 0x09, Num9 = 0x0A, Num0 = 0x0B,
        MINUS = 0x0C, EQUALS = 0x0D, BACKSPACE = 0x0E, TAB = 0x0F,
        Q = 0x10, W = 0x11, E = 0x12, R = 0x13, T = 0x14, Y = 0x15, U = 0x16, I = 0x17, O = 0x18, P = 0x19,
        LBRACKET = 0x1A, RBRACKET = 0x1B,
        ENTER = 0x1C, Enter = 0x1C,
        L_CONTROL = 0x1D, CONTROL_L = 0x1D, LEFTCONTROL = 0x1D,
        A = 0x1E, S = 0x1F, D = 0x20, F = 0x21, G = 0x22, H = 0x23, J = 0x24, K = 0x25, L = 0x26,
        SEMICOLON = 0x27, APOSTROPHE = 0x28, GRAVE = 0x29,
        L_SHIFT = 0x2A, LeftShift = 0x2A,
        BACKSLASH = 0x2B,
        Z = 0x2C, X = 0x2D, C = 0x2E, V = 0x2F, B = 0x30, N = 0x31, M = 0x32,
        COMMA = 0x33, PERIOD = 0x34, SLASH = 0x35,
        R_SHIFT = 0x36, RightShift = 0x36,
        MULTIPLY = 0x37, L_ALT = 0x38, SPACE = 0x39, CAPSLOCK = 0x3A,
        F1 = 0x3B, F2 = 0x3C, F3 = 0x3D, F4 = 0x3E, F5 = 0x3F, F6 = 0x40, F7 = 0x41, F8 = 0x42, F9 = 0x43, F10 = 0x44,
        NUMLOCK = 0x45, SCROLL = 0x46,
        NUMPAD7 = 0x47, NUMPAD8 = 0x48, NUMPAD9 = 0x49, SUBTRACT = 0x4A,
        NUMPAD4 = 0x4B, NUMPAD5 = 0x4C, NUMPAD6 = 0x4D, ADD = 0x4E,
        NUMPAD1 = 0x4F, NUMPAD2 = 0x50, NUMPAD3 = 0x51, NUMPAD0 = 0x52, DECIMAL = 0x53,
        F11 = 0x57, F12 = 0x58,
        KANA = 0x70, CONVERT = 0x79, NOCONVERT = 0x7B, YEN = 0x7D,
        CIRCUMFLEX = 0x90, AT = 0x91, COLON = 0x92, UNDERLINE = 0x93, KANJI = 0x94,
        NUMPADENTER = 0x9C,
        R_CONTROL = 0x9D, CONTROL_R = 0x9D, RIGHTCONTROL = 0x9D,
        DIVIDE = 0xB5, SYSRQ = 0xB7, R_ALT = 0xB8, PAUSE = 0xC5,
        HOME = 0xC7,
        UP_ARROW = 0xC8, Up = 0xC8,
        PAGEUP = 0xC9,
        LEFT_ARROW = 0xCB, Left = 0xCB,
        RIGHT_ARROW = 0xCD, Right = 0xCD,
        END = 0xCF,
        DOWN_ARROW = 0xD0, Down = 0xD0,
        PAGEDOWN = 0xD1, INSERT = 0xD2, DELETE = 0xD3,
        L_WIN = 0xDB, R_WIN = 0xDC, APPS = 0xDD,
    }

    /// <summary>A key this frame: up, pushed this frame, held, released this frame.</summary>
    public enum KeyState
    {
        KeyUp = 0,
        Push = 1, PUSH = 1, OnDown = 1, DownNow = 1,
        Hold = 2, KeyDown = 2, Press = 2, ON = 2,
        OnUp = 3,
    }

    /// <summary>A mouse button this frame: free, pushed this frame, held, released this frame.</summary>
    public enum MouseState
    {
        Free = 0,
        Push = 1, PUSH = 1, Down = 1, On = 1,
        Hold = 2,
        Release = 3, Released = 3, RELEASE = 3, PushedUp = 3, Pull = 3, Pop = 3, Up = 3, LockUp = 3, Frees = 3,
    }
}

namespace umw
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>The input of the current frame, taken from the events file (UMW_EVENTS), one event a
    /// line: "&lt;frame&gt; &lt;event&gt; &lt;arguments&gt;", frames counted from 0, '#' starts a comment.
    /// Events: keydown K, keyup K, key K (down, up the next frame), move X Y,
    /// mousedown B [X Y], mouseup B [X Y], click B X Y (down, up the next frame), text CHARACTERS
    /// (typed into the input method while it is enabled); K is a KeyCode name, B left, right or wheel.
    /// A push within half a second of the last push of the same key or button is a double click.</summary>
    static class Input
    {
        static readonly SortedDictionary<int, List<Action>> events = new SortedDictionary<int, List<Action>>();
        static readonly bool[] keys = new bool[256], keysBefore = new bool[256], keysDoubleClicked = new bool[256];
        static readonly int[] keysPushedAt = new int[256];
        static readonly bool[] buttons = new bool[3], buttonsBefore = new bool[3], buttonsDoubleClicked = new bool[3];
        static readonly int[] buttonsPushedAt = new int[3];
        internal static Point2D MousePosition;

        internal static void Load(string path)
        {
            events.Clear();
            foreach (var array in new[] { keys, keysBefore, keysDoubleClicked, buttons, buttonsBefore, buttonsDoubleClicked }) Array.Clear(array, 0, array.Length);
            for (int i = 0; i < keysPushedAt.Length; i++) keysPushedAt[i] = int.MinValue / 2;
            for (int i = 0; i < buttonsPushedAt.Length; i++) buttonsPushedAt[i] = int.MinValue / 2;
            MousePosition = new Point2D();
            if (string.IsNullOrEmpty(path)) return;
            int lineNumber = 0;
            foreach (var rawLine in File.ReadAllLines(path))
            {
                lineNumber++;
                string line = rawLine.Trim();
                if (line == "" || line.StartsWith("#")) continue;
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    int frame = int.Parse(words[0]);
                    switch (words[1])
                    {
                        case "keydown": At(frame, SetKey(words[2], true)); break;
                        case "keyup": At(frame, SetKey(words[2], false)); break;
                        case "key": At(frame, SetKey(words[2], true)); At(frame + 1, SetKey(words[2], false)); break;
                        case "move": At(frame, Move(words[2], words[3])); break;
                        case "mousedown":
                        case "mouseup":
                            if (words.Length > 3) At(frame, Move(words[3], words[4]));
                            At(frame, SetButton(words[2], words[1] == "mousedown"));
                            break;
                        case "click":
                            At(frame, Move(words[3], words[4]));
                            At(frame, SetButton(words[2], true));
                            At(frame + 1, SetButton(words[2], false));
                            break;
                        case "text":
                            string text = line.Substring(line.IndexOf("text", words[0].Length, StringComparison.Ordinal) + 5);
                            At(frame, () => { if (InputMethod.Enable) InputMethod.Text += text; });
                            break;
                        default: throw new FormatException("unknown event " + words[1]);
                    }
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
                {
                    throw new FormatException(path + ":" + lineNumber + ": " + e.Message, e);
                }
            }
        }

        static void At(int frame, Action action)
        {
            List<Action> list;
            if (!events.TryGetValue(frame, out list)) events[frame] = list = new List<Action>();
            list.Add(action);
        }

        static Action SetKey(string name, bool down)
        {
            var key = (KeyCode)Enum.Parse(typeof(KeyCode), name);
            return () => keys[(byte)key] = down;
        }

        static Action SetButton(string name, bool down)
        {
            int button = Array.IndexOf(new[] { "left", "right", "wheel" }, name);
            if (button < 0) throw new FormatException("unknown button " + name);
            return () => buttons[button] = down;
        }

        static Action Move(string x, string y)
        {
            var position = new Point2D(int.Parse(x), int.Parse(y));
            return () => MousePosition = position;
        }

        /// <summary>Keeps the last frame's state for the edges, then applies this frame's events.</summary>
        internal static void NextFrame(int frame)
        {
            Array.Copy(keys, keysBefore, keys.Length);
            Array.Copy(buttons, buttonsBefore, buttons.Length);
            List<Action> list;
            if (events.TryGetValue(frame, out list)) foreach (var action in list) action();
            int doubleClickFrames = Math.Max(1, Core.TargetFPS / 2);
            for (int i = 0; i < keys.Length; i++)
                keysDoubleClicked[i] = Pushed(keys, keysBefore, keysPushedAt, i, frame, doubleClickFrames);
            for (int i = 0; i < buttons.Length; i++)
                buttonsDoubleClicked[i] = Pushed(buttons, buttonsBefore, buttonsPushedAt, i, frame, doubleClickFrames);
            AsyncInput.Record();
        }

        static bool Pushed(bool[] now, bool[] before, int[] pushedAt, int i, int frame, int doubleClickFrames)
        {
            if (!now[i] || before[i]) return false;
            bool doubled = frame - pushedAt[i] <= doubleClickFrames;
            pushedAt[i] = doubled ? int.MinValue / 2 : frame;
            return doubled;
        }

        internal static KeyState Key(KeyCode key)
        {
            byte i = (byte)key;
            return keys[i] ? (keysBefore[i] ? KeyState.Hold : KeyState.Push) : (keysBefore[i] ? KeyState.OnUp : KeyState.KeyUp);
        }

        internal static bool KeyDoubleClicked(KeyCode key) { return keysDoubleClicked[(byte)key]; }

        internal static MouseState Button(int i)
        {
            return buttons[i] ? (buttonsBefore[i] ? MouseState.Hold : MouseState.Push) : (buttonsBefore[i] ? MouseState.Release : MouseState.Free);
        }

        internal static bool ButtonDoubleClicked(int i) { return buttonsDoubleClicked[i]; }
    }

    public static class Keyborad
    {
        public static KeyState GetState(KeyCode key) { return Input.Key(key); }
        public static bool DoubleClicked(KeyCode key) { return Input.KeyDoubleClicked(key); }
    }

    public static class Mouse
    {
        public static MouseState LeftState { get { return Input.Button(0); } }
        public static MouseState RightState { get { return Input.Button(1); } }
        public static MouseState WheelState { get { return Input.Button(2); } }
        public static Point2D Position { get { return Input.MousePosition; } }
    }

    /// <summary>One frame's input as AsyncInput collects it.</summary>
    public class AsyncInputState
    {
        public MouseState MouseLeftState { get; internal set; }
        public MouseState MouseRightState { get; internal set; }
        public MouseState MouseWheelState { get; internal set; }
        public bool DoubleClickedLeft { get; internal set; }
        public Point2D MousePosition { get; internal set; }
        /// <summary>Indexed by (byte)KeyCode.</summary>
        public KeyState[] KeyStates { get; internal set; }
        public bool[] KeyDoubleClicked { get; internal set; }
    }

    /// <summary>Between Start and End, keeps each frame's input until GetInputs takes it.</summary>
    public static class AsyncInput
    {
        static readonly List<AsyncInputState> inputs = new List<AsyncInputState>();
        static bool started;

        public static void Start() { started = true; }

        public static void End()
        {
            started = false;
            inputs.Clear();
        }

        public static AsyncInputState[] GetInputs()
        {
            var result = inputs.ToArray();
            inputs.Clear();
            return result;
        }

        internal static void Record()
        {
            if (!started) return;
            inputs.Add(new AsyncInputState
            {
                MouseLeftState = Mouse.LeftState,
                MouseRightState = Mouse.RightState,
                MouseWheelState = Mouse.WheelState,
                DoubleClickedLeft = Input.ButtonDoubleClicked(0),
                MousePosition = Mouse.Position,
                KeyStates = Enumerable.Range(0, 256).Select(i => Keyborad.GetState((KeyCode)i)).ToArray(),
                KeyDoubleClicked = Enumerable.Range(0, 256).Select(i => Keyborad.DoubleClicked((KeyCode)i)).ToArray(),
            });
        }
    }

    /// <summary>The text input (IME). Headless there is no composition: typed text arrives whole.</summary>
    public static class InputMethod
    {
        static string text = "";

        public static string Text { get { return text; } set { text = value ?? ""; } }
        public static bool Enable { get; set; }
        public static bool IsComposing { get { return false; } }
        public static bool IsOpenedCandidate() { return false; }
        public static void SetIMEStatus(bool on) { }
    }
}

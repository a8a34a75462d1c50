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

/*
 * Takes a snapshot of keyboard state for every key code and answers later queries about it. The
 * snapshot comes from polling umw.Keyborad, from supplied arrays, or from a copy of another
 * instance's arrays. Each key's four-way state is packed into two parallel bool arrays indexed by
 * the key code cast to byte, and a third array holds the double-click flags. GetState unpacks the
 * pair, and the copy constructor builds an independent snapshot from the three arrays the
 * properties expose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts.Game
{
    /// <summary>
    /// キーボードの入力情報を格納するクラス
    /// </summary>
    class KeyboardInfo
    {
        /// <summary>
        /// キーの状態を表す配列を取得する
        /// </summary>
        public bool[] KeyState0 { get { return keystate0; } }

        /// <summary>
        /// KeyState0とAND演算していい感じに状態を取得するのに使用
        /// </summary>
        public bool[] KeyState1 { get { return keystate1; } }

        /// <summary>
        /// ダブルクリック状態を表す配列を取得する
        /// </summary>
        public bool[] KeyDoubleClicked { get { return this.keyDoubleClicked; } }

         /// <summary>
         /// Each key state is stored as a pair (keystate0, keystate1): KeyUp is (false,false),
         /// OnDown is (false,true), KeyDown is (true,false) and OnUp is (true,true). The 256 slots
         /// cover every value a byte index can take.
         /// </summary>
         private readonly bool[] keystate0 = new bool[256];
         private readonly bool[] keystate1 = new bool[256];
         private readonly bool[] keyDoubleClicked = new bool[256];

        /// <summary>
        /// Computed once for the type from Enum.GetValues. Both filling constructors loop over it,
        /// so any slot that no enum value maps to is never written and stays false.
        /// </summary>
        static readonly umw.KeyCode[] keycodes = System.Enum.GetValues(typeof(umw.KeyCode)).Cast<umw.KeyCode>().ToArray();

        public KeyboardInfo()
        {
            // Polls the live keyboard once per key code, so the object keeps the state seen at
            // construction and does not change afterwards.
            foreach (umw.KeyCode keycode in keycodes)
            {
                umw.KeyState keystate = umw.Keyborad.GetState(keycode);
                switch (keystate)
                {
                    case umw.KeyState.KeyUp:
                        this.keystate0[(byte)keycode] = false;
                        this.keystate1[(byte)keycode] = false;
                        break;
                    case umw.KeyState.OnDown:
                        this.keystate0[(byte)keycode] = false;
                        this.keystate1[(byte)keycode] = true;
                        break;
                    case umw.KeyState.KeyDown:
                        this.keystate0[(byte)keycode] = true;
                        this.keystate1[(byte)keycode] = false;
                        break;
                    case umw.KeyState.OnUp:
                        this.keystate0[(byte)keycode] = true;
                        this.keystate1[(byte)keycode] = true;
                        break;
                    // Any other state leaves both flags false, so GetState later reports it as
                    // KeyUp.
                    default:
                        break;
                }

                keyDoubleClicked[(byte)keycode] = umw.Keyborad.DoubleClicked(keycode);
            }
        }

        /// <summary>
        /// Both arrays are indexed by each key code's byte value, so each must be long enough for
        /// the largest code in umw.KeyCode or the indexing throws.
        /// </summary>
        public KeyboardInfo(umw.KeyState[] keystates, bool[] isDoubleClicked)
        {
            foreach (umw.KeyCode keycode in keycodes)
            {
                umw.KeyState keystate = keystates[(byte)keycode];
                switch (keystate)
                {
                    case umw.KeyState.KeyUp:
                        this.keystate0[(byte)keycode] = false;
                        this.keystate1[(byte)keycode] = false;
                        break;
                    case umw.KeyState.OnDown:
                        this.keystate0[(byte)keycode] = false;
                        this.keystate1[(byte)keycode] = true;
                        break;
                    case umw.KeyState.KeyDown:
                        this.keystate0[(byte)keycode] = true;
                        this.keystate1[(byte)keycode] = false;
                        break;
                    case umw.KeyState.OnUp:
                        this.keystate0[(byte)keycode] = true;
                        this.keystate1[(byte)keycode] = true;
                        break;
                    default:
                        break;
                }

                keyDoubleClicked[(byte)keycode] = isDoubleClicked[(byte)keycode];
            }
        }

        /// <summary>
        /// copyでコピーされて生成. 読み込み専用
        /// </summary>
        /// <param name="keystate0"></param>
        /// <param name="keystate1"></param>
        /// <param name="keyDoubleClicked"></param>
        public KeyboardInfo(bool[] keystate0, bool[] keystate1, bool[] keyDoubleClicked)
        {
            // Array.CopyTo throws if a source holds more than 256 entries, while a shorter source
            // fills only the leading slots and leaves the rest false. Copying into this instance's
            // own arrays keeps the snapshot separate from the source.
            keystate0.CopyTo(this.keystate0, 0);
            keystate1.CopyTo(this.keystate1, 0);
            keyDoubleClicked.CopyTo(this.keyDoubleClicked, 0);
        }

        /// <summary>
        /// Reverses the packing done by the constructors; for example keystate0 true and keystate1
        /// false gives KeyDown, matching the KeyDown case above.
        /// </summary>
        public umw.KeyState GetState(umw.KeyCode keycode)
        {
            byte code = (byte)keycode;
            if (keystate0[code] == true)
            {
                if (keystate1[code] == true)
                    return umw.KeyState.OnUp;   // 一応...
                else
                    return umw.KeyState.KeyDown;
            }
            else
            {
                if (keystate1[code] == true)
                    return umw.KeyState.OnDown;
                else
                    return umw.KeyState.KeyUp;
            }
        }

        public bool DoubleClicked(umw.KeyCode keycode)
        {
            return keyDoubleClicked[(byte)keycode];
        }
    }
}

/*
 * Polls the keyboard state and double-click flag of every KeyCode once per update and exposes the
 * result as PlayerKeyboardInfo. State lives in two arrays indexed by each key's byte value, reused
 * on every poll.
 */
using System;
using System.Linq;
using umw;
using thrts.Network;
using thrts.Extention;

namespace thrts.Game
{
    class KeyboardActor : Actor2D//キーボードの入力はキーが離れたときに伝達されないので、ここで自己解決するよ
    {
        KeyCode[] keycodes;
        public KeyboardInfo PlayerKeyboardInfo { get; private set; }

        KeyState[] keystates;
        bool[] keyDoubleClicked;

        public KeyboardActor()
            : base() {
            keycodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));
            // Sizes the arrays by the largest key byte plus one, so if the largest code were 200
            // they would hold 201 entries.
            var max = keycodes.Select(key => (byte)key).Max() + 1;
            keystates = new KeyState[max];
            keyDoubleClicked = new bool[max];
        }

        KeyboardInputPayload GetPlayerKeyboardInput() {
            foreach (var k in keycodes) {
                keystates[(byte)k] = Keyborad.GetState(k);
                keyDoubleClicked[(byte)k] = Keyborad.DoubleClicked(k);
            }
            return new KeyboardInputPayload(new KeyboardInfo(keystates, keyDoubleClicked));
        }

        public void ReloadKeyboardStatus() {
            // Only the KeyboardInfo is kept; the payload wrapper is discarded.
            PlayerKeyboardInfo = GetPlayerKeyboardInput().Keyboard;
        }

        public override void OnUpdate() {
            base.OnUpdate();
            ReloadKeyboardStatus();
        }
    }
}

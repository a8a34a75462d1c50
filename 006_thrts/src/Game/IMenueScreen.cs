/*
 * Menu screen contract: turns mouse and keyboard input into network commands, and draws.
 */
using System.Collections.Generic;

using thrts.Network;

namespace thrts.Game
{
    interface IMenueScreen
    {
        IEnumerable<NetworkCommandBase> ExecKeyboardAndMouseInputInMenueMode(MouseInfo mouseInfo, KeyboardInfo keyboardInfo);
        void Draw();
    }
}

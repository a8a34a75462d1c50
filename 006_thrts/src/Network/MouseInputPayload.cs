/*
 * Carries one mouse snapshot in a 64-byte appData buffer. Serialize writes two positions as int
 * pairs, then the left and right button states each followed by an int pair, then the wheel state,
 * the wheel rotation as a float and the left double-click flag, 49 bytes in all. The base class
 * then adds the envelope. DeserializeInputData reads the same field sizes in the same sequence and
 * builds a new Game.MouseInfo from three states, the rotation, the flag and two points.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace thrts.Network
{
    internal class MouseInputPayload : InputPayload
    {
        public Game.MouseInfo Mouse { get; private set; }

        public MouseInputPayload()
        {
            // The buffer has room for the 49 bytes Serialize writes, and the other 15 stay zero.
            // If a received payload has no appData block, this zeroed buffer is decoded instead,
            // giving zero states and positions.
            appData = new byte[64];
            PayloadType = InputPayloadType.MouseInput;
        }

        public MouseInputPayload(Game.MouseInfo mouse)
        {
            appData = new byte[64];
            PayloadType = InputPayloadType.MouseInput;
            Mouse = mouse;
        }

        public override byte[] Serialize()
        {
            var p = 0;
            
            BitConverter.GetBytes(Mouse.MousePosition.X).CopyTo(appData, p); p += sizeof(int);
            BitConverter.GetBytes(Mouse.MousePosition.Y).CopyTo(appData, p); p += sizeof(int);
            BitConverter.GetBytes(Mouse.ScreenPosition.X).CopyTo(appData, p); p += sizeof(int);
            BitConverter.GetBytes(Mouse.ScreenPosition.Y).CopyTo(appData, p); p += sizeof(int);

            BitConverter.GetBytes((int)Mouse.LeftState).CopyTo(appData, p); p += sizeof(int);
            BitConverter.GetBytes(Mouse.MousePosition.X).CopyTo(appData, p); p += sizeof(int);
            BitConverter.GetBytes(Mouse.MousePosition.Y).CopyTo(appData, p); p += sizeof(int);
            
            BitConverter.GetBytes((int)Mouse.RightState).CopyTo(appData, p); p += sizeof(int);
            BitConverter.GetBytes(Mouse.MousePosition.X).CopyTo(appData, p); p += sizeof(int);
            BitConverter.GetBytes(Mouse.MousePosition.Y).CopyTo(appData, p); p += sizeof(int);
            
            BitConverter.GetBytes((int)Mouse.WheelState).CopyTo(appData, p); p += sizeof(int);
            // The cast to float makes the field exactly four bytes, which matches
            // BitConverter.ToSingle on the reading side.
            BitConverter.GetBytes((float)Mouse.WheelRotate).CopyTo(appData, p); p += sizeof(float);
            
            // The flag takes one byte at offset 48, the last byte used.
            BitConverter.GetBytes(Mouse.DoubleClickedLeft).CopyTo(appData, p); p += sizeof(bool);

            return base.Serialize();
        }

        /// <summary>
        /// These reads have no length checks, so an appData shorter than 49 bytes makes
        /// BitConverter throw.
        /// </summary>
        public override void DeserializeInputData()
        {
            var p = 0;

            int iTemp1, iTemp2;
            umw.MouseState mouseState1, mouseState2, mouseState3;
            float wheelRotate;
            bool doubleClicked;

            iTemp1 = BitConverter.ToInt32(appData, p);
            p += sizeof(int);
            iTemp2 = BitConverter.ToInt32(appData, p);
            p += sizeof(int);
            umw.Point2D screenPos = new umw.Point2D(iTemp1, iTemp2);

            iTemp1 = BitConverter.ToInt32(appData, p);
            p += sizeof(int);
            iTemp2 = BitConverter.ToInt32(appData, p);
            p += sizeof(int);
            umw.Point2D pos = new umw.Point2D(iTemp1, iTemp2);

            mouseState1 = (umw.MouseState)(BitConverter.ToInt32(appData, p));
            p += sizeof(int);
            iTemp1 = BitConverter.ToInt32(appData, p);
            p += sizeof(int);
            iTemp2 = BitConverter.ToInt32(appData, p);
            p += sizeof(int);

            mouseState2 = (umw.MouseState)(BitConverter.ToInt32(appData, p));
            p += sizeof(int);
            iTemp1 = BitConverter.ToInt32(appData, p);
            p += sizeof(int);
            iTemp2 = BitConverter.ToInt32(appData, p);
            p += sizeof(int);

            mouseState3 = (umw.MouseState)(BitConverter.ToInt32(appData, p));
            p += sizeof(int);
            wheelRotate = BitConverter.ToSingle(appData, p);
            p += sizeof(float);

            doubleClicked = BitConverter.ToBoolean(appData, p);
            p += sizeof(bool);

            Mouse = new Game.MouseInfo(mouseState1, mouseState2, mouseState3, wheelRotate, doubleClicked, screenPos, pos);
        }
    }
}

/*
 * Packs keyboard state into appData for network input. Three bool arrays from Game.KeyboardInfo
 * (KeyState0, KeyState1 and KeyDoubleClicked) are each written as an Int16 element count followed
 * by the bits packed eight per byte. Serialize fills the fixed 128-byte appData before the base
 * class writes the envelope. DeserializeInputData reads the three arrays back in the same order
 * with one shared cursor and builds a new KeyboardInfo from them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace thrts.Network
{
    internal class KeyboardInputPayload : InputPayload
    {
        public Game.KeyboardInfo Keyboard;

        public KeyboardInputPayload()
        {
            PayloadType = InputPayloadType.KeyboardInput;
            Keyboard = new Game.KeyboardInfo();
            // The buffer has a fixed size, and bytes past the three packed arrays stay zero. If a
            // received payload has no appData block, this zeroed buffer decodes as three empty
            // arrays.
            appData = new byte[128];
        }

        public KeyboardInputPayload(Game.KeyboardInfo keyboard)
        {
            PayloadType = InputPayloadType.KeyboardInput;
            Keyboard = keyboard;
            appData = new byte[128];
        }

        /// <summary>
        /// Bit j of byte i holds element i*8+j, lowest bit first. For example, [true, false, true]
        /// becomes one byte of value 5, and 10 elements take (10+7)/8 = 2 bytes.
        /// </summary>
        private static byte[] bitsToBytes(bool[] bits)
        {
            var byteLen = (bits.Length + 7) / 8;
            byte[] bytes = new byte[byteLen];
            for (int i = 0; i < byteLen; i++)
            {
                byte bByte = 0x00;
                for (int j = 0; j < 8; j++)
                    if (i * 8 + j < bits.Length)
                        bByte = (byte)(bByte | ((bits[i * 8 + j] == true) ? (byte)(1 << j) : 0));
                bytes[i] = bByte;
            }
            return bytes;
        }

        /// <summary>
        /// This returns false without touching bits or pos when count is negative, exceeds bits, or
        /// needs more bytes than remain after pos; on success pos advances by (count+7)/8.
        /// </summary>
        private static bool bytesToBits(byte[] bytes, ref bool[] bits, ref int pos, int count)
        {
            if (count < 0 || bits.Length < count)
                return false;
            if (pos < 0 || bytes.Length - pos < (count + 7) / 8)
                return false;

            // Buffer全体でのbit位置。
            for (int i = 0; i < (count + 7) / 8; ++i)
            {
                for (int j = 0; j < 8; ++j)
                {
                    if (i * 8 + j < count)
                    {
                        bits[i * 8 + j] = ((bytes[pos] & (1 << j)) != 0);
                    }
                }
                ++pos;  // 次byteへ。
            }
            return true;
        }

        /// <summary>
        /// With fewer than two bytes left, this moves pos to the end and returns 0. A negative
        /// count also gives 0, although pos has already moved past it. Other counts are clamped to
        /// the bits the rest of the buffer can hold, so the following bytesToBits call has enough
        /// bytes.
        /// </summary>
        private static int readBitsLength(byte[] bytes, ref int pos)
        {
            if (bytes.Length - pos < sizeof(Int16))
            {
                pos = bytes.Length;
                return 0;
            }
            int length = BitConverter.ToInt16(bytes, pos); pos += sizeof(Int16);
            if (length < 0)
                return 0;
            return Math.Min(length, (bytes.Length - pos) * 8);
        }

        /// <summary>
        /// KeyStateの２つの配列および直前のキーボード入力情報を
        /// Byte配列に詰め込んでいく
        /// </summary>
        /// <returns></returns>
        public override byte[] Serialize()
        {
            var p = 0;
            byte[] tempBytes = null;

            BitConverter.GetBytes((short)Keyboard.KeyState0.Length).CopyTo(appData, p); p += sizeof(Int16);
            tempBytes = bitsToBytes(Keyboard.KeyState0);
            tempBytes.CopyTo(appData, p); p += tempBytes.Length;

            BitConverter.GetBytes((short)Keyboard.KeyState1.Length).CopyTo(appData, p); p += sizeof(Int16);
            tempBytes = bitsToBytes(Keyboard.KeyState1);
            tempBytes.CopyTo(appData, p); p += tempBytes.Length;

            BitConverter.GetBytes((short)Keyboard.KeyDoubleClicked.Length).CopyTo(appData, p); p += sizeof(Int16);
            tempBytes = bitsToBytes(Keyboard.KeyDoubleClicked);
            tempBytes.CopyTo(appData, p); p += tempBytes.Length;
            
            return base.Serialize();
        }

        /// <summary>
        /// KeyStateの２つの配列および直前のキーボード入力情報をDeserializeする
        /// </summary>
        public override void DeserializeInputData()
        {
            var p = 0;

            int length = readBitsLength(appData, ref p);
            bool[] keyState0 = new bool[length];
            bytesToBits(appData, ref keyState0, ref p, length);

            length = readBitsLength(appData, ref p);
            bool[] keyState1 = new bool[length];
            bytesToBits(appData, ref keyState1, ref p, length);

            length = readBitsLength(appData, ref p);
            bool[] keyDoubleClicked = new bool[length];
            bytesToBits(appData, ref keyDoubleClicked, ref p, length);

            Keyboard = new Game.KeyboardInfo(keyState0, keyState1, keyDoubleClicked);
        }
    }
    
}

/*
 * Defines the envelope shared by every network input payload and turns received bytes back into
 * the matching subclass. New payloads copy game, player, user and frame numbers from static
 * defaults, so IncFrame, DecFrame, ResetFrameNum and Reset act as process-wide state for every
 * payload built afterwards. Subclasses fill InputData or appData and then call base Serialize,
 * which writes a fixed header and both length-prefixed blocks. Deserialize peeks at the type,
 * creates the matching subclass, parses the header into it and then lets that subclass decode its
 * own data.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace thrts.Network
{
    internal class InputPayload
    {
        public enum InputPayloadType
        {
            Nothing,
            MouseInput,
            KeyboardInput,
            CommandInput,
            NetworkInternalCommandInput,
            HashInput,
            ChatInput,
        }

        /// <summary>
        /// This field is private and only Reset writes it, so parameterless construction always
        /// yields GameID -1.
        /// </summary>
        static int DefaultGameID = -1;
        public static int DefaultPlayerID = -1;
        public static int DefaultUserID = 0;
        public static int DefaultFrameNum = 0;

        public int GameID { get; set; }
        public int PlayerID { get; set; }
        public int UserID { get; set; }
        public int FrameNum { get; set; }

        public long TimeBin { get; set; }

        public InputPayload.InputPayloadType PayloadType { get; set; }
        public byte[] InputData { get; set; }


        protected byte[] appData { get; set; }
        /// <summary>
        /// Only payloads constructed after the call see the new frame number.
        /// </summary>
        public static void IncFrame()
        {
            DefaultFrameNum++;
        }

        public static void DecFrame()
        {
            DefaultFrameNum--;
        }

        public static void ResetFrameNum()
        {
            DefaultFrameNum = 0;
        }

        public static void Reset()
        {
            DefaultGameID = -1;
            DefaultPlayerID = -1;
            DefaultUserID = 0;
            DefaultFrameNum = 0;
        }

        /// <summary>
        /// The subclass constructors run this first, so each one gets the current defaults and a
        /// DateTime.ToBinary stamp before it sets its own PayloadType.
        /// </summary>
        public InputPayload()
        {
            GameID = DefaultGameID;
            PlayerID = DefaultPlayerID;
            UserID = DefaultUserID;
            FrameNum = DefaultFrameNum;

            TimeBin = DateTime.Now.ToBinary();
            
            PayloadType = InputPayloadType.Nothing;
            InputData = new byte[0];
            appData = new byte[0];
        }

        /// <summary>
        /// This constructor leaves UserID and TimeBin at 0 and takes the frame argument instead of
        /// DefaultFrameNum; passing -1 for pID or gID selects the static default.
        /// </summary>
        public InputPayload(InputPayloadType type, int pID = -1, int gID = -1, int frame = 0)
        {
            PayloadType = type;
            if (pID != -1)
                PlayerID = pID;
            else
                PlayerID = DefaultPlayerID;
            if (gID != -1)
                GameID = gID;
            else
                GameID = DefaultGameID;
            FrameNum = frame;
            InputData = new byte[0];
            appData = new byte[0];
        }

        /// <summary>
        /// The field order is type, UserID, GameID, PlayerID, FrameNum, TimeBin, then the InputData
        /// length and bytes, then the appData length and bytes. With both blocks empty, the result
        /// is 5*4 + 8 + 4 + 4 = 36 bytes.
        /// </summary>
        public virtual byte[] Serialize()
        {
            var length = sizeof(int) + sizeof(int) + sizeof(int) + sizeof(int) + sizeof(int) + sizeof(long) + sizeof(int) + InputData.Length + sizeof(int) + appData.Length;

            var p = 0;
            var bytes = new byte[length];

            BitConverter.GetBytes((int)PayloadType).CopyTo(bytes, p);
            p += sizeof(int);
            BitConverter.GetBytes(UserID).CopyTo(bytes, p);
            p += sizeof(int);
            BitConverter.GetBytes(GameID).CopyTo(bytes, p);
            p += sizeof(int);
            BitConverter.GetBytes(PlayerID).CopyTo(bytes, p);
            p += sizeof(int);
            BitConverter.GetBytes(FrameNum).CopyTo(bytes, p);
            p += sizeof(int);
            BitConverter.GetBytes(TimeBin).CopyTo(bytes, p);
            p += sizeof(long);
            BitConverter.GetBytes(InputData.Length).CopyTo(bytes, p);
            p += sizeof(int);
            InputData.CopyTo(bytes, p);
            p += InputData.Length;
            BitConverter.GetBytes(appData.Length).CopyTo(bytes, p);
            p += sizeof(int);
            appData.CopyTo(bytes, p);
            p += appData.Length;

            return bytes;
        }

        /// <summary>
        /// This needs at least 32 bytes from startIndex, which is the header plus the InputData
        /// length; shorter input returns early and leaves the constructor's values in place.
        /// </summary>
        void localDeserialize(byte[] data, int startIndex)
        {
            if (data.Length - startIndex < sizeof(int) * 6 + sizeof(long))
                return;
            PayloadType = (InputPayloadType)(BitConverter.ToInt32(data, startIndex));
            startIndex += sizeof(int);
            UserID = BitConverter.ToInt32(data, startIndex);
            startIndex += sizeof(int);
            GameID = BitConverter.ToInt32(data, startIndex);
            startIndex += sizeof(int);
            PlayerID = BitConverter.ToInt32(data, startIndex);
            startIndex += sizeof(int);
            FrameNum = BitConverter.ToInt32(data, startIndex);
            startIndex += sizeof(int);
            TimeBin = BitConverter.ToInt64(data, startIndex);
            startIndex += sizeof(long);
            int inputDataSize = BitConverter.ToInt32(data, startIndex);
            startIndex += sizeof(int);
            
            // A length that runs past the end is cut to the bytes left, so truncated input gives a
            // shorter block instead of an exception. A negative length stops parsing here and
            // keeps the constructor's InputData and appData.
            if (data.Length - startIndex < inputDataSize)
                inputDataSize = data.Length - startIndex;
            if (inputDataSize < 0)
                return;
            InputData = new byte[inputDataSize];
            Array.Copy(data, startIndex, InputData, 0, inputDataSize);
            startIndex += inputDataSize;
            // Without an appData length, appData stays as the subclass constructor left it, for
            // example the zeroed keyboard or mouse buffer.
            if (data.Length - startIndex < sizeof(int))
                return;
            int appDataSize = BitConverter.ToInt32(data, startIndex);
            startIndex += sizeof(int);
            if (data.Length - startIndex < appDataSize)
                appDataSize = data.Length - startIndex;
            if (appDataSize < 0)
                return;
            appData = new byte[appDataSize];
            Array.Copy(data, startIndex, appData, 0, appDataSize);
            startIndex += appDataSize;
        }

        /// <summary>
        /// The type is read before any length check, so fewer than four bytes after startIndex make
        /// BitConverter throw. localDeserialize reads the type again into PayloadType, so a
        /// NetworkInternalCommandInput payload keeps that type on its CommandInputPayload.
        /// </summary>
        public static InputPayload Deserialize(byte[] data, int startIndex)
        {
            var type = (InputPayloadType)BitConverter.ToInt32(data, startIndex);
            switch (type)
            {
                case InputPayloadType.MouseInput:
                    var mouse = new MouseInputPayload();
                    mouse.localDeserialize(data, startIndex);
                    mouse.DeserializeInputData();
                    return mouse;

                case InputPayloadType.KeyboardInput:
                    var keyboard = new KeyboardInputPayload(null);
                    keyboard.localDeserialize(data, startIndex);
                    keyboard.DeserializeInputData();
                    return keyboard;

                case InputPayloadType.CommandInput:
                case InputPayloadType.NetworkInternalCommandInput:
                    var command = new CommandInputPayload(null);
                    command.localDeserialize(data, startIndex);
                    command.DeserializeInputData();
                    return command;

                case InputPayloadType.HashInput:
                    var hash = new HashInputPayload(null);
                    hash.localDeserialize(data, startIndex);
                    hash.DeserializeInputData();
                    return hash;
                    
                // Other values, including Nothing and ChatInput, give a plain InputPayload whose
                // blocks are parsed but not decoded.
                default:
                    var payload = new InputPayload();
                    payload.localDeserialize(data, startIndex);
                    payload.DeserializeInputData();
                    return payload;
            }
        }

        /// <summary>
        /// Deserialize calls this only after the header and both blocks are read, so overrides can
        /// rely on InputData and appData already being set.
        /// </summary>
        public virtual void DeserializeInputData()
        {
            //nothing
        }
    }
}

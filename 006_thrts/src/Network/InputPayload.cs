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
            
            if (data.Length - startIndex < inputDataSize)
                inputDataSize = data.Length - startIndex;
            if (inputDataSize < 0)
                return;
            InputData = new byte[inputDataSize];
            Array.Copy(data, startIndex, InputData, 0, inputDataSize);
            startIndex += inputDataSize;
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

        public static InputPayload Deserialize(byte[] data, int startIndex)
        {
            var tempType = (InputPayloadType)BitConverter.ToInt32(data, startIndex);
            switch (tempType)
            {
                case InputPayloadType.MouseInput:
                    var temp1 = new MouseInputPayload();
                    temp1.localDeserialize(data, startIndex);
                    temp1.DeserializeInputData();
                    return temp1;

                case InputPayloadType.KeyboardInput:
                    var temp2 = new KeyboardInputPayload(null);
                    temp2.localDeserialize(data, startIndex);
                    temp2.DeserializeInputData();
                    return temp2;

                case InputPayloadType.CommandInput:
                case InputPayloadType.NetworkInternalCommandInput:
                    var temp3 = new CommandInputPayload(null);
                    temp3.localDeserialize(data, startIndex);
                    temp3.DeserializeInputData();
                    return temp3;

                case InputPayloadType.HashInput:
                    var temp4 = new HashInputPayload(null);
                    temp4.localDeserialize(data, startIndex);
                    temp4.DeserializeInputData();
                    return temp4;
                    
                default:
                    var temp = new InputPayload();
                    temp.localDeserialize(data, startIndex);
                    temp.DeserializeInputData();
                    return temp;
            }
        }

        public virtual void DeserializeInputData()
        {
            //nothing
        }
    }
}

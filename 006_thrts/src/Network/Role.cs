/*
 * Gathers the game inputs for one frame, and carries a give-up command between peers.
 * InputParameter keeps its payloads in a list that stays sorted, and that list is also the lock
 * that guards them. Its Serialize method and its parsers share one format: a 4-byte count, then
 * each payload as a 4-byte length followed by its bytes. Network commands read their fields
 * through their base constructor, then act on a World in Execution.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using thrts.Game;

namespace thrts.Network
{
    /// <summary>
    /// 1フレーム内の入力情報をひとまとめにしたクラス
    /// </summary>
    class InputParameter
    {
        /// <summary>
        /// Starts at the constructor's frame (-1 by default). appendInput raises it to the highest
        /// FrameNum seen on a payload that carries DefaultUserID, and Clear resets it.
        /// </summary>
        public int FrameNum { get; private set; }

        public List<InputPayload> Inputs { get; private set; }

        /// <summary>
        /// A scratch buffer reused by each Serialize call, so Serialize only touches it while
        /// holding the lock on Inputs.
        /// </summary>
        List<byte> buf = new List<byte>();

        public InputParameter(int flame)
        {
            this.FrameNum = flame;
            this.Inputs = new List<InputPayload>();
            return;
        }

        public InputParameter() : this(-1)
        {
            return;
        }

        /// <summary>
        /// バイト配列から入力情報を追加します
        /// </summary>
        public bool appendInputByData(byte[] data)
        {
            if (data == null) return false;

            InputPayload payload = new InputPayload();
            payload.InputData = new byte[data.Length];
            data.CopyTo(payload.InputData, 0);

            return this.appendInput(payload);
        }

        public bool appendInputBySerializedPayload(byte[] serializedData, int pos = 0)
        {
            if (serializedData == null) return false;

            InputPayload newData = InputPayload.Deserialize(serializedData, pos);

            return this.appendInput(newData);
        }

        public bool appendInput(InputPayload payload)
        {
            if (payload == null) return false;

            bool lockTaken = false;
            try
            {
                // Every method that reads or changes Inputs locks this same list. Monitor can be
                // entered again by the thread that holds it, so appendInputsByParam can call this
                // while it holds the lock.
                Monitor.Enter(this.Inputs, ref lockTaken);
                if (payload.UserID == InputPayload.DefaultUserID)
                {
                    // 入力送信に使われている場合は次の入力で送られる可能性があるので、
                    // 保持しているフレーム最大値を超える場合に限り加算する。
                    // ゲーム本編で行われる加算の代わりに行うので、取りあえずは実害ない。
                    if (this.FrameNum < payload.FrameNum)
                    {
                        this.FrameNum = payload.FrameNum;
                    }
                }

                this.Inputs.Add(payload);
                // The list is sorted again after each add, so it stays in a fixed order: frame,
                // then player, payload type, data length, data bytes, user, game and TimeBin. Two
                // peers holding the same payloads therefore serialize them in the same order.
                this.Inputs.Sort(new Comparison<InputPayload>((a, b) =>
                {
                    if (a.FrameNum != b.FrameNum)
                    {
                        return a.FrameNum - b.FrameNum;
                    }

                    if (a.PlayerID != b.PlayerID)
                    {
                        return a.PlayerID - b.PlayerID;
                    }

                    if (a.PayloadType != b.PayloadType)
                    {
                        return (int)a.PayloadType - (int)b.PayloadType;
                    }

                    if (a.InputData.Length != b.InputData.Length)
                    {
                        return a.InputData.Length - b.InputData.Length;
                    }

                    for (int i = 0; i < a.InputData.Length; i++)
                    {
                        if (a.InputData[i] != b.InputData[i])
                        {
                            // Bytes are promoted to int before the subtraction, so a pair such as
                            // 0x01 against 0xFF gives -254 and sorts the shorter value first.
                            return a.InputData[i] - b.InputData[i];
                        }
                    }

                    if (a.FrameNum != b.FrameNum)
                    {
                        return a.FrameNum - b.FrameNum;
                    }

                    if (a.UserID != b.UserID)
                    {
                        return a.UserID - b.UserID;
                    }

                    if (a.GameID != b.GameID)
                    {
                        return a.GameID - b.GameID;
                    }

                    // TimeBin is compared with greater-than instead of subtraction. The result is
                    // always -1 or 1 here, whatever the size of the gap.
                    if (a.TimeBin != b.TimeBin)
                    {
                        if (a.TimeBin > b.TimeBin)
                        {
                            return 1;
                        }
                        else
                        {
                            return -1;
                        }
                    }

                    return 0;
                }));
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.Inputs);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns -1 when param is null. Otherwise it returns how many non-null payloads from
        /// param were added. Only this instance's list is locked, not param's list.
        /// </summary>
        public int appendInputsByParam(InputParameter param)
        {
            if (param == null) return -1;

            int result = 0;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.Inputs, ref lockTaken);
                foreach (InputPayload beQueuedPayload in param.Inputs.Where(a => a != null))
                {
                    if (this.appendInput(beQueuedPayload))
                    {
                        result++;
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.Inputs);
                }
            }

            return result;
        }
        /// <summary>
        /// Each payload is added through appendInput, so FrameNum and the sort order are kept.
        /// Example: a count of 2 with lengths 10 and 6 needs 4+4+10+4+6 = 28 bytes. If the buffer
        /// is cut to 20 bytes, the second entry fails the length check and the method returns 1.
        /// </summary>
        public int appendInputsBySerializedParam(byte[] buf)
        {
            if (buf == null) return -1;
            if (buf.Length < 4) return -1;

            int result = 0;
            int pos = 0;

            int size = BitConverter.ToInt32(buf, pos);
            pos += 4;

            for (int i = 0; i < size; i++)
            {
                // Any entry whose length field or body would run past the end of the buffer stops
                // the parse. Payloads that were already added stay in the list.
                if (buf.Length < pos + 4) break;

                int length = BitConverter.ToInt32(buf, pos);
                pos += 4;

                if (buf.Length < pos + length) break;

                // An entry with a length of zero or less is skipped, and pos does not move past
                // it.
                if (length > 0)
                {
                    if (this.appendInputBySerializedPayload(buf, pos))
                    {
                        result++;
                    }
                    pos += length;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks Contains first so it can report whether anything was removed. Both steps run
        /// under the lock, so no other thread can change the list between them.
        /// </summary>
        public bool removeInput(InputPayload payload)
        {
            lock (this.Inputs)
            {
                if (this.Inputs.Contains(payload) == false)
                {
                    return false;
                }
                this.Inputs.Remove(payload);
            }

            return true;
        }
        /// <summary>
        /// Resets the frame and empties the list in one locked step, so no thread sees one change
        /// without the other.
        /// </summary>
        public void Clear(int frame = -1)
        {
            lock (this.Inputs)
            {
                this.FrameNum = frame;
                this.Inputs.Clear();
            }
            return;
        }

        /// <summary>
        /// BitConverter writes the count and lengths in the machine's byte order. The result is a
        /// new array from ToArray, so later calls, which reuse buf, do not change it.
        /// </summary>
        public byte[] Serialize()
        {
            lock (this.Inputs)
            {
                this.buf.Clear();

                // 格納数追加
                this.buf.AddRange(BitConverter.GetBytes(this.Inputs.Count()));

                // ペイロード追記
                foreach (InputPayload input in this.Inputs)
                {
                    byte[] payload = input.Serialize();
                    this.buf.AddRange(BitConverter.GetBytes(payload.Length));
                    this.buf.AddRange(payload);
                }

                return this.buf.ToArray();
            }
        }

        /// <summary>
        /// Parses the same format as appendInputsBySerializedParam, but into a fresh instance. A
        /// buffer shorter than 4 bytes gives an empty instance with FrameNum -1.
        /// </summary>
        public static InputParameter Deserialize(byte[] buf)
        {
            InputParameter result = new InputParameter();

            if (buf.Length < 4) return result;

            int pos = 0;

            int size = BitConverter.ToInt32(buf, pos);
            pos += 4;

            for (int i = 0; i < size; i++)
            {
                if (buf.Length < pos + 4) break;

                int length = BitConverter.ToInt32(buf, pos);
                pos += 4;

                if (buf.Length < pos + length) break;

                if (length > 0)
                {
                    result.appendInputBySerializedPayload(buf, pos);
                    pos += length;
                }
            }


            return result;
        }
    }

    /// <summary>
    /// Derived classes fill their fields through the stream constructor and turn themselves back
    /// into bytes with Serialize.
    /// </summary>
    abstract class NetworkCommandBase
    {
        public abstract CommandType CommandType { get; }
        public abstract byte[] Serialize();
        protected abstract void Deserialize(MemoryStream memoryStream);
        public abstract void Execution(World world);

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public NetworkCommandBase()
        {
            return;
        }

        /// <summary>
        /// デシリアライズ(受信の時使うやつ)
        /// </summary>
        /// <param name="memoryStream"></param>
        public NetworkCommandBase(MemoryStream memoryStream)
        {
            // This calls the derived override before the derived constructor body runs. An
            // override must therefore not depend on anything that body sets.
            this.Deserialize(memoryStream);
            return;
        }
    }


    class GiveUpCommand : NetworkCommandBase
    {
        public override CommandType CommandType
        {
            get
            {
                return CommandType.GiveUp;
            }
        }

        /// <summary>
        /// 降参する陣営
        /// </summary>
        public byte FactionID { get; private set; }

        //   Constructor / Destructor

        /// <summary>
        /// 送信コンス
        /// </summary>
        /// <param name="factionID">降参する陣営</param>
        public GiveUpCommand(byte factionID)
            : base()
        {
            this.SetCommand_GiveUp(factionID);
            return;
        }
        public GiveUpCommand(MemoryStream memoryStream)
            : base(memoryStream)
        {
            return;
        }

        private void SetCommand_GiveUp(byte factionID)
        {
            this.FactionID = factionID;
            return;
        }

        /// <summary>
        /// Writes two bytes: the command type, then the faction.
        /// </summary>
        public override byte[] Serialize()
        {
            byte[] buf = new byte[] {
                (byte)this.CommandType,
                this.FactionID,
            };
            return buf;
        }

        protected override void Deserialize(MemoryStream memoryStream)
        {
            // Reads only the faction byte, so the stream must already be past the type byte that
            // Serialize puts first. At the end of the stream, ReadByte returns -1, and the
            // unchecked cast turns that into 255.
            byte factionID = unchecked((byte)memoryStream.ReadByte());

            this.SetCommand_GiveUp(factionID);
            return;
        }

        /// <summary>
        /// 降参します
        /// </summary>
        public override void Execution(World world)
        {
            // Ignores faction indexes outside the world's list. Example: with 3 factions, an ID of
            // 3 or 255 returns without doing anything.
            if ((int)this.FactionID >= world.Factions_.Count())
            {
                return;
            }

            Faction f = world.Factions_[(int)this.FactionID];
            // Only a faction that is still alive loses, so the same give-up arriving twice has no
            // further effect. After a loss, the computer players are checked to see whether they
            // give up too.
            if (f.State == FactionState.Alive)
            {
                f.Lose();
                world.CheckCOMToGiveUp();
            }
            return;
        }
    }
}

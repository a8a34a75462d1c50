/*
 * Chat network command. It truncates text to 28 characters, serializes faction, icon path and
 * message, shows the text to everyone or only to teammates, and runs cheat phrases when cheats are
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using thrts.Extention;
using thrts.Game;
using umw;

namespace thrts.Network
{
    using umw;
    class ChatCommand : NetworkCommandBase
    {
        #region 静的フィールド

        public const int MaxTextSize = 28;

        /// <summary>
        /// Loaded once in the static constructor and shared by all instances.
        /// </summary>
        static StaticSound chatSound;

        #endregion
        #region プロパティ

        public override CommandType CommandType { get { return CommandType.Chat; } }

        public string Message { get; private set; }

        public byte FactionID { get; private set; }

        public string IconPath { get; private set; }

        #endregion
        #region 静的コンストラクタ

        static ChatCommand()
        {
            chatSound = SoundManager.CreateStaticSound("System/SoundEffect/Chat.wav", 16, 1, false);
        }

        #endregion
        #region コンストラクタ

        public ChatCommand(byte factionID, string iconPath, string message)
        {
            SetCommand_Chat(factionID, iconPath, message);
        }

        public ChatCommand(MemoryStream memoryStream)
            : base(memoryStream)
        {
        }

        #endregion
        #region メソッド

        void SetCommand_Chat(byte factionID, string iconPath, string message)
        {
            // Both construction and deserialization pass through here, so received text is
            // truncated as well; a 40-character message keeps its first 28.
            Message = (MaxTextSize < message.Length) ? message.Substring(0, MaxTextSize) : message;
            FactionID = factionID;
            IconPath = iconPath;
        }

        public override byte[] Serialize()
        {
            // Wire layout: type byte, faction byte, int32 icon byte count, icon bytes, int32
            // message byte count, message bytes. The counts are UTF-8 byte lengths, not character
            // counts.
            var messageBuf = Encoding.UTF8.GetBytes(Message);
            // A null IconPath is sent as zero bytes and comes back as an empty string.
            var iconBuf = Encoding.UTF8.GetBytes(IconPath ?? "");

            var buf = new List<byte>();
            buf.Add((byte)CommandType);
            buf.Add(FactionID);
            buf.AddRange(BitConverter.GetBytes(iconBuf.Length));
            buf.AddRange(iconBuf);
            buf.AddRange(BitConverter.GetBytes(messageBuf.Length));
            buf.AddRange(messageBuf);

            return buf.ToArray();
        }

        protected override void Deserialize(MemoryStream memoryStream)
        {
            // The type byte has already been read by the dispatcher, so reading starts at the
            // faction byte. ToArray returns the stream's own bytes, so Position works as an index
            // into that array.
            var bytes = memoryStream.ToArray();
            var factionID = (byte)memoryStream.ReadByte();

            var iconBufSizeInChars = ClampToRemaining(memoryStream, memoryStream.ReadInt32());
            var iconPath = Encoding.UTF8.GetString(bytes, (int)memoryStream.Position, iconBufSizeInChars);
            // The position is advanced by hand because GetString reads from the array, not from
            // the stream.
            memoryStream.Position += iconBufSizeInChars;

            var messageBufSizeInChars = ClampToRemaining(memoryStream, memoryStream.ReadInt32());
            var message = Encoding.UTF8.GetString(bytes, (int)memoryStream.Position, messageBufSizeInChars);
            memoryStream.Position += messageBufSizeInChars;

            SetCommand_Chat(factionID, iconPath, message);
        }

        /// <summary>
        /// Limits a length read from the wire to the bytes left, and never below zero. With Length
        /// 20 and Position 10, a size of 50 gives 10 and a size of -5 gives 0.
        /// </summary>
        static int ClampToRemaining(MemoryStream memoryStream, int size)
        {
            var remaining = Math.Max(0L, memoryStream.Length - memoryStream.Position);
            return (int)Math.Max(0L, Math.Min((long)size, remaining));
        }

        public override void Execution(World world)
        {
            // The message is shown to all when there are at most two human players (Players.Count
            // minus COMs), or when it starts with an ASCII or full-width asterisk. For example, 4
            // players with 2 COMs counts as 2 humans, so every message is shown. The && checks
            // bind before the ||.
            if (world.InitializeParameter.Players.Count - world.COMs.Length <= 2 || Message.Length > 0 && Message[0] == '*' || Message.Length > 0 && Message[0] == '＊')
            {
                chatSound.Play(false);
                world.UIScene.AppendChatLogMessage(IconPath, world.Factions_[FactionID].PlayerName, world.Factions_[FactionID].Color, Message, Color.White);
            }
            else if (world.IsSameTeam(world.Factions_[world.PlayerID], world.Factions_[FactionID]))
            {
                chatSound.Play(false);
                world.UIScene.AppendChatLogMessage(IconPath, world.Factions_[FactionID].PlayerName, world.Factions_[FactionID].Color, Message, Color.White);
            }

            // These checks run after display and require an exact match with either a short code
            // or a phrase; the text may also appear in the chat log.
            if (world.IsCheatEnable)
            {
                if (Message == "c1" || Message == "WhoRunBartertown")
                {
                    // Adds 10000 to each of resource indices 0 to 3 for the sender.
                    world.Factions_[FactionID].IncResource(0, 10000);
                    world.Factions_[FactionID].IncResource(1, 10000);
                    world.Factions_[FactionID].IncResource(2, 10000);
                    world.Factions_[FactionID].IncResource(3, 10000);
                }
                else if (Message == "c2" || Message == "LAY OF THE LAND")
                {
                    world.Map_.OpenAll(world.Factions[FactionID]);
                }
                else if (Message == "c3" || Message == "ihavethepower")
                {
                    var units = world.UnitManager_.GetUnits(a => a.Faction.Index == FactionID);

                    foreach (var u in units)
                    {
                        u.AddExperience(100000);
                    }
                }
                else if (Message == "c4" || Message == "Speed always wins")
                {
                    // c4 and c5 change every faction, not just the sender.
                    foreach (var f in world.Factions_)
                    {
                        f.WorkSpeed = 100;
                    }
                }
                else if (Message == "c5" || Message == "HanShotFirst")
                {
                    foreach (var f in world.Factions_)
                    {
                        f.CoolDownSpeed = 100;
                    }
                }
                else if (Message == "c6" || Message == "private square")
                {
                    world.Mission.PreparatoryPeriodTime = 0;
                }
                else if (Message == "c7")
                {
                    var units = world.UnitManager_.GetUnits(_ => true);

                    foreach (var u in units)
                    {
                        // Deals 1000000 damage with no source to every unit, of any faction.
                        u.BeDamaged(null, 1000000, new float[0], false);
                    }
                }
            }
        }

        #endregion
    }
}

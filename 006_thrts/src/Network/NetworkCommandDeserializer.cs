/*
 * Turns a received byte buffer into a lazy sequence of network commands. Each command begins with
 * a CommandType byte that picks a factory from a static table, and the factory reads the rest of
 * that command from the same stream. This works only if each factory consumes exactly its own
 * bytes, so the next loop starts at the next type byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using thrts.Extention;

namespace thrts.Network
{
    static class NetworkCommandDeserializer
    {
        #region 静的フィールド

        /// <summary>
        /// Built once in the static constructor; a type that is not in this table ends decoding.
        /// </summary>
        static Dictionary<CommandType, Func<MemoryStream, NetworkCommandBase>> commandTypeToNetworkCommandBase;

        /// <summary>
        /// Static and so shared across all uses; Reset is the only place shown that clears it.
        /// </summary>
        public static Dictionary<int, List<int>> PreviousReceivedUnitID = new Dictionary<int, List<int>>();

        #endregion
        #region 静的コンストラクタ

        static NetworkCommandDeserializer()
        {
            commandTypeToNetworkCommandBase = new Dictionary<CommandType, Func<MemoryStream, NetworkCommandBase>>
            {
                { CommandType.Chat, memoryStream => new ChatCommand(memoryStream) },
                { CommandType.Flare, memoryStream => new FlareCommand(memoryStream) },
                { CommandType.Unit_SelectPosition, memoryStream => new UnitSelectPositionCommand(memoryStream) },
                { CommandType.Unit_SelectObject, memoryStream => new UnitSelectObjectCommand(memoryStream) },
                { CommandType.Unit_StayCansel, memoryStream => new UnitStayCanselCommand(memoryStream) },
                { CommandType.Unit_StayCanselAll, memoryStream => new UnitStayCanselAllCommand(memoryStream) },
                { CommandType.Unit_StartBuilding, memoryStream => new UnitStartBuildingCommand(memoryStream) },
                { CommandType.Unit_Stop, memoryStream => new UnitStopCommand(memoryStream) },
                { CommandType.Unit_Button, memoryStream => new UnitButtonCommand(memoryStream) },
                { CommandType.Unit_Button_Position, memoryStream => new UnitButtonPositionCommand(memoryStream) },
                { CommandType.Unit_Button_Object, memoryStream => new UnitButtonObjectCommand(memoryStream) },
                { CommandType.Unit_Button_ObjectOrPlace, memoryStream => new UnitButtonObjectOrPlaceCommand(memoryStream) },
                { CommandType.Unit_Button_AutoCast, memoryStream => new UnitButtonAutoCastCommand(memoryStream) },
                { CommandType.Building_Button, memoryStream => new BuildingButtonCommand(memoryStream) },
                { CommandType.Building_Button_Position, memoryStream => new BuildingButtonPositionCommand(memoryStream) },
                { CommandType.Building_Button_Object, memoryStream => new BuildingButtonObjectCommand(memoryStream) },
                { CommandType.Building_Button_ObjectOrPlace, memoryStream => new BuildingButtonObjectOrPlaceCommand(memoryStream) },
                { CommandType.Building_Button_Order, memoryStream => new BuildingButtonOrderCommand(memoryStream) },
                { CommandType.Building_Button_AutoCast, memoryStream => new BuildingButtonAutoCastCommand(memoryStream) },
                { CommandType.Building_SelectPosition, memoryStream => new BuildingSelectPositionCommand(memoryStream) },
                { CommandType.Building_SelectObject, memoryStream => new BuildingSelectObjectCommand(memoryStream) },
                { CommandType.Building_StayCansel, memoryStream => new BuildingStayCanselCommand(memoryStream) },
                { CommandType.Building_StayCanselAll, memoryStream => new BuildingStayCanselAllCommand(memoryStream) },
                { CommandType.Building_StartBuilding, memoryStream => new BuildingStartBuildingCommand(memoryStream) },
                { CommandType.Building_QueueCansel, memoryStream => new BuildingQueueCanselCommand(memoryStream) },
                { CommandType.GiveUp, memoryStream => new GiveUpCommand(memoryStream) },
                { CommandType.StartGiveUpVote, memoryStream => new StartGiveUpVoteCommand(memoryStream) },
                { CommandType.Cheat, memoryStream => new CheatCommand(memoryStream) },
                { CommandType.BombButton, memoryStream => new BombButtonCommand(memoryStream) }
            };
        }

        #endregion
        #region 静的メソッド

        public static void Reset()
        {
            PreviousReceivedUnitID.Clear();
        }

        public static IEnumerable<NetworkCommandBase> Deserialize(byte[] buf)
        {
            return Deserialize(buf, 0, buf.Length);
        }

        /// <summary>
        /// This is an iterator: nothing is read until enumeration starts, and the read-only stream
        /// over the buffer segment is disposed when enumeration ends or the enumerator is disposed.
        /// An unknown type stops the sequence, and the commands yielded before it stand while the
        /// bytes after it are ignored.
        /// </summary>
        public static IEnumerable<NetworkCommandBase> Deserialize(byte[] buf, int index, int count)
        {
            using (var memoryStream = new MemoryStream(buf, index, count, false))
            {
                while (memoryStream.Position < memoryStream.Length)
                {
                    var command = Deserialize(memoryStream);

                    if (command == null)
                    {
                        yield break;
                    }

                    yield return command;
                }
            }
        }

        /// <summary>
        /// Reads the type byte and hands the stream, now placed just past it, to the matching
        /// factory. It is called only while Position &lt; Length, so ReadByte does not hit
        /// end-of-stream here.
        /// </summary>
        static NetworkCommandBase Deserialize(MemoryStream memoryStream)
        {
            Func<MemoryStream, NetworkCommandBase> factory;

            if (!commandTypeToNetworkCommandBase.TryGetValue((CommandType)memoryStream.ReadByte(), out factory))
            {
                return null;
            }

            return factory(memoryStream);
        }

        #endregion
    }
}

/*
 * The Cheat command type (28) as the deserializer knows it. Nothing sends it: the cheats travel as chat
 * messages and ChatCommand.Execution runs them when the world allows cheats. Like StartGiveUpVoteCommand
 * it carries nothing past its type byte.
 */
using System.IO;
using thrts.Game;

namespace thrts.Network
{
    class CheatCommand : NetworkCommandBase
    {
        public override CommandType CommandType { get { return CommandType.Cheat; } }

        public CheatCommand(MemoryStream memoryStream)
            : base(memoryStream)
        {
        }

        public override byte[] Serialize()
        {
            return new[] { (byte)CommandType };
        }

        protected override void Deserialize(MemoryStream memoryStream)
        {
        }

        public override void Execution(World world)
        {
        }
    }
}

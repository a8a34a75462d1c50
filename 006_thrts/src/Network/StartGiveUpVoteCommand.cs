/*
 * Command with no payload: it serializes to its type byte alone, reads nothing back and does
 * nothing when executed.
 */
using System.IO;
using thrts.Game;

namespace thrts.Network
{
    class StartGiveUpVoteCommand : NetworkCommandBase
    {
        public override CommandType CommandType { get { return CommandType.StartGiveUpVote; } }

        public StartGiveUpVoteCommand(MemoryStream memoryStream)
            : base(memoryStream)
        {
        }

        public override byte[] Serialize()
        {
            // A single byte, so the dispatcher's type read consumes the whole command.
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

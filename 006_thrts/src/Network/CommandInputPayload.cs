/*
 * Wraps an already encoded command block: its bytes travel in InputData unchanged, so this class
 * adds nothing beyond the base envelope.
 */
namespace thrts.Network
{
    internal class CommandInputPayload : InputPayload
    {
        public CommandInputPayload(byte[] data = null)
        {
            PayloadType = InputPayloadType.CommandInput;
            if (data != null)
                InputData = data;
        }

        public override byte[] Serialize()
        {
            return base.Serialize();
        }

        public override void DeserializeInputData()
        {
        }
    }
}

/*
 * Carries a chat message inside the generic input envelope: Serialize stores the text as UTF-16
 * bytes in InputData before the base header is written, and DeserializeInputData turns those bytes
 * back into the message.
 */
using System.Text;

namespace thrts.Network
{
    /// <summary>
    /// Command交換の必要がなくなるのでNetworkCommandとの互換性は無視した。
    /// </summary>
    class ChatInputPayload : InputPayload
    {
        public string message { get; set; }

        public ChatInputPayload()
        {
            this.PayloadType = InputPayloadType.ChatInput;
            message = string.Empty;
        }

        public override byte[] Serialize()
        {
            InputData = Encoding.Unicode.GetBytes(message);

            return base.Serialize();
        }

        public override void DeserializeInputData()
        {
            this.message = Encoding.Unicode.GetString(InputData);
        }
    }
}

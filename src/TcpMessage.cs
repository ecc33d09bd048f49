/*
 * Pairs a message id with an optional protobuf body. SocketClient writes the id into each frame
 * header and uses it to choose the body type when decoding.
 */
using ProtoBuf;
using System.Text;


public class TcpMessage
{
    public enum MessageId
    {
        AUTH = 0x1,
        COMMAND,
        HEART_BEAT,
        PUSH,
        /// <summary>
        /// The values run AUTH 1, COMMAND 2, HEART_BEAT 3 and PUSH 4, followed by this explicit 5.
        /// </summary>
        SCCOMMONMESSAGE = 0x5
    }

    public MessageId messageId;
    public IExtensible message;

    public TcpMessage(MessageId messageId, IExtensible message = null)
    {
        this.messageId = messageId;
        this.message = message;
    }

    public override string ToString()
    {
        return new StringBuilder()
            .Append("messageId:").Append(messageId.ToString()).Append("\n")
            .Append("message:\n").Append(message == null ? string.Empty : message.ToString())
            .ToString();
    }
}

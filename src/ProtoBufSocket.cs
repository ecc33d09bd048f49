/*
 * Turns protobuf messages into bytes and back with protobuf-net, and assembles outgoing frames in
 * a growable memory buffer. ByteBuffer keeps integers in big-endian order and raw arrays in the
 * order they are written, and GetBytes copies out everything written so far.
 */
using System;
using System.IO;
using System.Net;
using ProtoBuf;

namespace ProtoBufSocket
{
    public static class ProtobufSerilizer
    {
        /// <summary>
        /// A message without a body, such as the heartbeat, gives an empty array.
        /// </summary>
        public static byte[] Serialize(IExtensible message)
        {
            if (message == null)
            {
                return new byte[0];
            }
            using (MemoryStream stream = new MemoryStream())
            {
                Serializer.NonGeneric.Serialize(stream, message);
                return stream.ToArray();
            }
        }

        public static T DeSerialize<T>(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                return Serializer.Deserialize<T>(stream);
            }
        }
    }

    /// <summary>
    /// Builds a frame; integers are written in network byte order.
    /// </summary>
    public class ByteBuffer
    {
        private readonly MemoryStream mStream;

        private ByteBuffer(int capacity)
        {
            // The capacity only presizes the stream; writing past it grows the stream.
            mStream = new MemoryStream(capacity);
        }

        public static ByteBuffer Allocate(int capacity)
        {
            return new ByteBuffer(capacity);
        }

        public void WriteInt(int value)
        {
            // HostToNetworkOrder swaps the bytes on a little-endian host, so the value 1 is
            // written as 00 00 00 01.
            WriteBytes(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value)));
        }

        public void WriteBytes(byte[] bytes)
        {
            mStream.Write(bytes, 0, bytes.Length);
        }

        public byte[] GetBytes()
        {
            return mStream.ToArray();
        }
    }
}

// Stand-in for Xbox LIVE networking (Microsoft.Xna.Framework.Net), which no package serves: packet
// reader/writer that really read and write, and a loopback in place of a network session.
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketReader : BinaryReader
    {
        public PacketReader() : this(new MemoryStream()) { }
        public PacketReader(Stream stream) : base(stream) { }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : this(new MemoryStream()) { }
        public PacketWriter(Stream stream) : base(stream) { }
    }

    /// <summary>
    /// Stand-in for a network session holding only the local gamer: every packet sent comes
    /// back as received. Writer and reader must be built with their parameterless constructors.
    /// </summary>
    public sealed class LoopbackSession
    {
        private readonly Queue<byte[]> packets = new Queue<byte[]>();

        public bool IsDataAvailable { get { return packets.Count > 0; } }

        /// <summary>Sends what the writer holds and empties it.</summary>
        public void SendData(PacketWriter writer)
        {
            MemoryStream stream = (MemoryStream)writer.BaseStream;
            writer.Flush();
            packets.Enqueue(stream.ToArray());
            stream.SetLength(0);
        }

        /// <summary>Puts the oldest packet received into the reader, ready to read.</summary>
        public void ReceiveData(PacketReader reader)
        {
            MemoryStream stream = (MemoryStream)reader.BaseStream;
            byte[] packet = packets.Dequeue();
            stream.SetLength(0);
            stream.Write(packet, 0, packet.Length);
            stream.Position = 0;
        }
    }
}

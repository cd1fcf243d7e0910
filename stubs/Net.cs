// SKELETON (contract): stand-in for Xbox LIVE networking (Microsoft.Xna.Framework.Net).
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketReader : BinaryReader
    {
        public PacketReader(Stream stream) : base(stream) { }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter(Stream stream) : base(stream) { }
    }
}

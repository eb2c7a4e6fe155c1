/*
 * Carries a watcher count as 8 bytes: the type int, then NumWatchers. The default count is -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MeetingRoomClientModel.Models.DataPackets
{
    public class HeartBeatPacket : DataPacket
    {
        public int NumWatchers;

        public HeartBeatPacket()
            : this(-1)
        {
        }

        public HeartBeatPacket(int NumWatchers)
            : base(PacketType.HeartBeat)
        {
            this.NumWatchers = NumWatchers;
        }

        public override void FromByteArray(byte[] data)
        {
            // Skips the type int and reads the count from bytes 4 to 7. A buffer shorter than 8
            // bytes makes BitConverter throw.
            int offset = 4;
            this.NumWatchers = getInt(data, offset, out offset);
        }

        public override byte[] ToByteArray()
        {
            List<byte> buff = new List<byte>();
            buff.AddRange(BitConverter.GetBytes((int)constructType));
            buff.AddRange(BitConverter.GetBytes(this.NumWatchers));
            return buff.ToArray();
        }
    }
}

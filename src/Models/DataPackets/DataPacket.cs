/*
 * Base for every packet. It stores the PacketType that subclasses write as their first 4 bytes and
 * provides read helpers. Each helper returns a value and, through the out parameter, the offset
 * just past it, so reads chain as getInt(data, offset, out offset).
 */
using System;

namespace MeetingRoomClientModel.Models.DataPackets
{
    [Serializable]
    public abstract class DataPacket
    {
        public PacketType constructType;
        public abstract byte[] ToByteArray();
        public abstract void FromByteArray(byte[] data);

        public DataPacket(PacketType ct)
        {
            constructType = ct;
        }

        protected int getInt(byte[] source, int start, out int consumed)
        {
            int toReturn = BitConverter.ToInt32(source, start);
            consumed = start + 4;
            return toReturn;
        }

        protected bool getBool(byte[] source, int start, out int consumed)
        {
            bool toReturn = BitConverter.ToBoolean(source, start);
            consumed = start + 1;
            return toReturn;
        }

        protected byte[] getBytes(byte[] source, int start, int count, out int consumed)
        {
            // The test is written as start > Length - count so that start + count cannot overflow.
            // With a 10-byte source, start 8 and count 4 fail, because 8 > 6.
            if (count < 0 || start < 0 || start > source.Length - count)
                throw new ArgumentOutOfRangeException("count");
            byte[] toReturn = new byte[count];
            Buffer.BlockCopy(source, start, toReturn, 0, count);
            consumed = start + count;
            return toReturn;
        }

        protected void copyBytes(byte[] source, byte[] dest, int offset)
        {
            Buffer.BlockCopy(source, 0, dest, offset, source.Length);
        }
    }
}

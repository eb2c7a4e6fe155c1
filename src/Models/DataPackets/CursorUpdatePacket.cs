/*
 * Carries a cursor position with a stream id, an update counter and the access credentials, in two
 * byte forms. ToByteArray writes every field, and FromByteArray reads them back in the same order.
 * CustomerDataToByteArray writes only the type, the position and the counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MeetingRoomClientModel.Models.DataPackets
{
    [Serializable]
    public class CursorUpdatePacket : ForCustomerDataPacket
    {
        public int updateNumber;
        public int pid;
        public int x;
        public int y;
        public string accessCode;
        public string accessKey;
        public CursorUpdatePacket()
            : this(-1, -1, -1, -1, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// The key is passed before the code, the reverse of the order in which they are
        /// serialized.
        /// </summary>
        public CursorUpdatePacket(int x, int y, int pid, int updateNumber,string accessKey, string accessCode)
            : base(PacketType.CursorUpdate)
        {
            this.x = x; this.y = y; this.pid = pid; this.updateNumber = updateNumber;
            this.accessKey = accessKey; this.accessCode = accessCode;
        }

        public override byte[] CustomerDataToByteArray()
        {
            // Produces 16 bytes: type, x, y and updateNumber. The pid and both credentials are
            // left out.
            List<byte> buff = new List<byte>();
            buff.AddRange(BitConverter.GetBytes((int)constructType));
            buff.AddRange(BitConverter.GetBytes(x));
            buff.AddRange(BitConverter.GetBytes(y));
            buff.AddRange(BitConverter.GetBytes(updateNumber));
            return buff.ToArray();
        }

        public override void FromByteArray(byte[] data)
        {
            // Skips the type int. The reads must match ToByteArray field for field.
            int offset = 4;
            this.x = getInt(data, offset, out offset);
            this.y = getInt(data, offset, out offset);
            this.pid = getInt(data, offset, out offset);
            this.updateNumber = getInt(data, offset, out offset);


            // Each string is a 4-byte length followed by that many UTF-8 bytes. A length that runs
            // past the end of the buffer makes getBytes throw.
            int codelen = getInt(data, offset, out offset);
            byte[] codeBytes = getBytes(data, offset, codelen, out offset);
            this.accessCode = UTF8Encoding.UTF8.GetString(codeBytes);

            codelen = getInt(data, offset, out offset);
            codeBytes = getBytes(data, offset, codelen, out offset);
            this.accessKey = UTF8Encoding.UTF8.GetString(codeBytes);
            
        }

        public override byte[] ToByteArray()
        {
            List<byte> buff = new List<byte>();
            buff.AddRange(BitConverter.GetBytes((int)constructType));
            buff.AddRange(BitConverter.GetBytes(x));
            buff.AddRange(BitConverter.GetBytes(y));
            buff.AddRange(BitConverter.GetBytes(pid));
            buff.AddRange(BitConverter.GetBytes(updateNumber));

            // The length is taken from the encoded bytes, not the string, because a non-ASCII
            // character takes several UTF-8 bytes. With code "ABC" and key "XY" the packet is 20 +
            // 4 + 3 + 4 + 2 = 33 bytes. A null string makes GetBytes throw ArgumentNullException.
            byte[] codeBytes = UTF8Encoding.UTF8.GetBytes(accessCode);
            buff.AddRange(BitConverter.GetBytes(codeBytes.Length));
            buff.AddRange(codeBytes);

            codeBytes = UTF8Encoding.UTF8.GetBytes(accessKey);
            buff.AddRange(BitConverter.GetBytes(codeBytes.Length));
            buff.AddRange(codeBytes);

            return buff.ToArray();
        }
    }
}

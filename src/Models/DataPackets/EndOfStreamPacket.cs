/*
 * Signals that a stream has ended and carries the stream id and the access credentials. The layout
 * is the type int, then pid, then the code and the key, each as a 4-byte length followed by UTF-8
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MeetingRoomClientModel.Models.DataPackets
{
    public class EndOfStreamPacket : DataPacket
    {
        public int pid;
        public string accessKey;
        public string accessCode;

        public EndOfStreamPacket()
            : this(-1, string.Empty, string.Empty)
        {

        }

        /// <summary>
        /// StreamIdentifier is stored in pid. The key is passed before the code but serialized
        /// after it.
        /// </summary>
        public EndOfStreamPacket(int StreamIdentifier, string accessKey, string accessCode)
            : base(PacketType.DoneMsg)
        {
            this.pid = StreamIdentifier;
            this.accessKey = accessKey;
            this.accessCode = accessCode;
        }

        public override void FromByteArray(byte[] data)
        {
            // Starts after the type int and reads the fields in exactly the order ToByteArray
            // writes them.
            int offset = 4;
            this.pid = base.getInt(data, offset, out offset);
            int codelen = base.getInt(data, offset, out offset);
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
            buff.AddRange(BitConverter.GetBytes(this.pid));

            // With pid 7, code "ABC" and key "XY" the result is 4 + 4 + 4 + 3 + 4 + 2 = 21 bytes.
            // A null string makes GetBytes throw; the parameterless constructor uses empty
            // strings, so a default packet serializes.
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

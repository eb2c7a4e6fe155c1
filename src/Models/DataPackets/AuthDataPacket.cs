/*
 * Carries an access code and key for login. ToByteArray writes the type int, then the raw UTF-8
 * bytes of both strings with no length prefixes. FromByteArray reads them back at fixed widths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MeetingRoomClientModel.Models.DataPackets
{
    public class AuthDataPacket : DataPacket
    {
        public string AccessCode;
        public string AccessKey;

        public AuthDataPacket()
            : this(string.Empty, string.Empty)
        {
        }

        public AuthDataPacket(string AccessCode, string AccessKey)
            : base(PacketType.AuthData)
        {
            this.AccessCode = AccessCode;
            this.AccessKey = AccessKey;
        }

        public override void FromByteArray(Byte[] data)
        {
            // Skips the 4-byte type, then takes exactly 9 bytes for the code and 64 for the key. A
            // shorter buffer makes getBytes throw ArgumentOutOfRangeException.
            int offset = 4;
            this.AccessCode = UTF8Encoding.UTF8.GetString(getBytes(data, offset, 9, out offset));
            this.AccessKey = UTF8Encoding.UTF8.GetString(getBytes(data, offset, 64, out  offset));
        }

        public override byte[] ToByteArray()
        {
            List<Byte> buff = new List<byte>();
            buff.AddRange(BitConverter.GetBytes((int)constructType));
            buff.AddRange(UTF8Encoding.UTF8.GetBytes(AccessCode));
            buff.AddRange(UTF8Encoding.UTF8.GetBytes(AccessKey));
            return buff.ToArray();
        }
    }
}

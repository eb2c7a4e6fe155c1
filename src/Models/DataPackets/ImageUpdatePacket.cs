/*
 * Carries a batch of changed tiles together with the frame size, a chunk counter, a force flag and
 * the access credentials. ToByteArray and FromByteArray share one layout. In it, each
 * SerializableImageChunk is written with its own 4-byte length prefix, so the reader can slice the
 * chunk out and hand it to that chunk's FromByteArray. CustomerDataToByteArray emits a shorter
 * form with only the counter, the frame size and the chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MeetingRoomClientModel.Models.DataPackets
{
    [Serializable]
    public class ImageUpdatePacket : ForCustomerDataPacket
    {
        /// <summary>
        /// Leaves newChunks null, so both serializers throw NullReferenceException until chunks are
        /// assigned.
        /// </summary>
        public ImageUpdatePacket()
            : this(0,string.Empty,null,-1,false, 0,0, string.Empty)
        {
        }

        public ImageUpdatePacket(int pid, string accessCode, SerializableImageChunk[] newChunks, int chunkNumber, bool isForce,int width,int height, string accessKey)
            : base(PacketType.ImageUpdate)
        {
            this.pid = pid;
            this.accessCode = accessCode;
            this.newChunks = newChunks;
            this.chunkNumber = chunkNumber;
            this.isForce = isForce;
            this.Width = width;
            this.Height = height;
            this.accessKey = accessKey;
        }

        public int chunkNumber;
        public int pid;
        public bool isForce;
        public string accessCode;
        public SerializableImageChunk[] newChunks;
        public int Width;
        public int Height;
        public string accessKey;
        
        
        public int byteSize { get {
            // Adds 8, two per code character, each chunk's byteSize, 1 and 8 more. With code "ABC"
            // and one chunk of 1000 image bytes this is 8 + 6 + 1016 + 1 + 8 = 1039.
            return 4 * 2 + (string.IsNullOrEmpty(accessCode) ? 0 : accessCode.Length * 2) +
                (newChunks == null ? 0 : newChunks.Sum(x => x.byteSize)) + 1 + 4 * 2;
        } }

       

        public override void FromByteArray(byte[] data)
        {
            int offset = 4;
            this.pid = getInt(data, offset, out offset);
            this.chunkNumber = getInt(data, offset, out offset);
            this.Width = getInt(data, offset, out offset);
            this.Height = getInt(data, offset, out offset);
            // The bool takes one byte, so after type, pid, chunkNumber, Width and Height (20
            // bytes) the code length starts at byte 21.
            this.isForce = getBool(data, offset, out offset);
            int codelen = getInt(data, offset, out offset);
            byte[] codeBytes = getBytes(data, offset, codelen, out offset);
            this.accessCode = UTF8Encoding.UTF8.GetString(codeBytes);

            codelen = getInt(data, offset, out offset);
            codeBytes = getBytes(data, offset, codelen, out offset);
            this.accessKey = UTF8Encoding.UTF8.GetString(codeBytes);

            int numSECs = getInt(data, offset, out offset);
            // Every chunk needs at least its 4-byte length prefix. A count above the remaining
            // bytes divided by 4 therefore cannot be genuine and is rejected before the array is
            // allocated.
            if (numSECs < 0 || numSECs > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data");
            this.newChunks = new SerializableImageChunk[numSECs];
            for (int i = 0; i < numSECs; ++i)
            {
                // Each section is exactly one chunk's ToByteArray output, so the chunk parses it
                // from offset 0.
                int sectionSize = getInt(data, offset, out offset);
                this.newChunks[i] = new SerializableImageChunk();
                this.newChunks[i].FromByteArray(getBytes(data, offset, sectionSize, out offset));
            }
        }

        public override byte[] ToByteArray()
        {
            List<byte> buff = new List<byte>();
            buff.AddRange(BitConverter.GetBytes((int)constructType));
            buff.AddRange(BitConverter.GetBytes(this.pid));
            buff.AddRange(BitConverter.GetBytes(this.chunkNumber));
            buff.AddRange(BitConverter.GetBytes(this.Width));
            buff.AddRange(BitConverter.GetBytes(this.Height));
            // BitConverter writes the bool as a single byte, which matches the single byte getBool
            // consumes.
            buff.AddRange(BitConverter.GetBytes(this.isForce));
            byte[] codeBytes = UTF8Encoding.UTF8.GetBytes(accessCode);

            buff.AddRange(BitConverter.GetBytes(codeBytes.Length));
            buff.AddRange(codeBytes);

            codeBytes = UTF8Encoding.UTF8.GetBytes(accessKey);
            buff.AddRange(BitConverter.GetBytes(codeBytes.Length));
            buff.AddRange(codeBytes);

            // The chunk list is a count, then a length and the bytes for each chunk.
            buff.AddRange(BitConverter.GetBytes(this.newChunks.Length));
            for (int i = 0; i < this.newChunks.Length; ++i)
            {
                byte[] temp = this.newChunks[i].ToByteArray();
                buff.AddRange(BitConverter.GetBytes(temp.Length));
                buff.AddRange(temp);
            }

            return buff.ToArray();
        }

        public override byte[] CustomerDataToByteArray()
        {
            List<byte> buff = new List<byte>();
            buff.AddRange(BitConverter.GetBytes((int)constructType));
            // Leaves out pid, isForce and both credentials. The chunk list is encoded the same way
            // as in ToByteArray.
            buff.AddRange(BitConverter.GetBytes(this.chunkNumber));
            buff.AddRange(BitConverter.GetBytes(this.Width));
            buff.AddRange(BitConverter.GetBytes(this.Height));

            buff.AddRange(BitConverter.GetBytes(this.newChunks.Length));
            for (int i = 0; i < this.newChunks.Length; ++i)
            {
                byte[] temp = this.newChunks[i].ToByteArray();
                buff.AddRange(BitConverter.GetBytes(temp.Length));
                buff.AddRange(temp);
            }

            return buff.ToArray();
        }
    }
}

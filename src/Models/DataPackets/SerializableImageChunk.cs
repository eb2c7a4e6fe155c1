/*
 * Holds one tile's grid position, its size in pixels and its JPEG bytes. Unlike the other packets
 * it writes no type header. Its bytes start directly with posx, and FromByteArray reads from
 * offset 0. It is embedded inside ImageUpdatePacket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MeetingRoomClientModel.Models.DataPackets
{
    public class SerializableImageChunk : DataPacket
    {
        public int posx, posy;
        public int pxx, pxy;
        public byte[] imgData;

        public SerializableImageChunk() : this(0, 0, 0, 0, null)
        {
        }

        public SerializableImageChunk(int posx, int posy, int pxx, int pxy, byte[] imgData) : base(PacketType.ImageChunk)
        {
            this.posx = posx;
            this.posy = posy;
            this.pxx = pxx;
            this.pxy = pxy;
            this.imgData = imgData;
        }

        /// <summary>
        /// Four ints plus the image length, so 1000 image bytes give 1016.
        /// </summary>
        public int byteSize { get { return 4 * 4 + (imgData == null ? 0 : imgData.Length); } }


        public override void FromByteArray(byte[] data)
        {
            int offset = 0;
            this.posx = getInt(data, offset, out offset);
            this.posy = getInt(data, offset, out offset);
            this.pxx = getInt(data, offset, out offset);
            this.pxy = getInt(data, offset, out offset);
            int imgSize = getInt(data, offset, out offset);
            this.imgData = getBytes(data, offset, imgSize, out offset);
        }

        public override byte[] ToByteArray()
        {
            List<byte> buff = new List<byte>();
            buff.AddRange(BitConverter.GetBytes(this.posx));
            buff.AddRange(BitConverter.GetBytes(this.posy));
            buff.AddRange(BitConverter.GetBytes(this.pxx));
            buff.AddRange(BitConverter.GetBytes(this.pxy));
            // The image length comes before the data so that FromByteArray knows how many bytes to
            // take. imgData must not be null here.
            buff.AddRange(BitConverter.GetBytes(this.imgData.Length));
            buff.AddRange(imgData);
            return buff.ToArray();
        }
    }
}

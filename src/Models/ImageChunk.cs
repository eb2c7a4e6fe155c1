/*
 * Holds one screen tile as an Image and keeps a cached JPEG encoding of it and an MD5 hash of
 * those bytes, both built lazily. Replacing the image through Chunk marks the tile dirty and drops
 * both caches. The next read of ChunkBytes then re-encodes and the next read of ChunkHash rehashes
 * the new bytes. TryUpdateImage is the entry point: it swaps in the incoming image only when its
 * pixels differ or a refresh is forced. Each tile has its own MD5 hasher, which Dispose releases.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace MeetingRoomClientModel.Models
{
    public class ImageChunk : IDisposable
    {
        public ImageChunk()
        {
            _Hasher = MD5.Create();
        }

        private Image _Chunk;
        private byte[] _ChunkBytes;
        private byte[] _ChunkHash;
        private System.Security.Cryptography.HashAlgorithm _Hasher;

        public bool NeedsRefresh { get; private set; }

        public Image Chunk
        {
            get
            {
                return _Chunk;
            }
            set
            {
                // The flag is set and both caches are nulled together, so neither getter can
                // return bytes or a hash from the previous image.
                NeedsRefresh = true;
                _Chunk = value;
                _ChunkBytes = null;
                _ChunkHash = null;
            }
        }

        public byte[] ChunkBytes
        {
            get
            {
                // An empty array counts as missing, so a zero-length value assigned through the
                // setter is re-encoded from the image on the next read.
                if (NeedsRefresh || _ChunkBytes == null || _ChunkBytes.Length == 0)
                {
                    if (_Chunk == null)
                    {
                        _ChunkBytes = null;
                        return null;
                    }
                    else
                    {
                        using (var mem = new System.IO.MemoryStream())
                        {
                            _Chunk.Save(mem, System.Drawing.Imaging.ImageFormat.Jpeg);
                            _ChunkBytes = mem.ToArray();
                        }
                    }
                }
                // The flag is cleared on every read, even when a cached array is returned.
                NeedsRefresh = false;
                return _ChunkBytes;
            }
            set
            {
                _ChunkBytes = value;
            }
        }

        public byte[] ChunkHash
        {
            get
            {
                // NeedsRefresh is tested before ChunkBytes is read below, because that read clears
                // the flag.
                if (NeedsRefresh || _ChunkHash == null || _ChunkHash.Length == 0)
                {
                    if (ChunkBytes == null)
                    {
                        _ChunkHash = null;
                        return null;
                    }
                    _ChunkHash = _Hasher.ComputeHash(ChunkBytes);
                }
                return _ChunkHash;
            }
            set
            {
                _ChunkHash = value;
            }
        }

        public bool TryUpdateImage(Image newChunk, bool doForce = false)
        {
            // Short-circuiting skips the pixel comparison when doForce is true, and UpdateImage
            // runs only when the images differ. A true result therefore always means the tile now
            // holds newChunk.
            return (doForce || !ImagesAreSame(newChunk)) && UpdateImage(newChunk);
        }

        private bool UpdateImage(Image newChunk)
        {
            // The old image is disposed before it is replaced, so the tile owns every image handed
            // to it.
            if (Chunk != null)
                Chunk.Dispose();
            Chunk = newChunk;
            return true;
        }
        

        private bool ImagesAreSame(Image newChunk)
        {
            // The checks run cheapest first: same reference, then a null on either side, then size
            // and pixel format. Only bitmaps reach the byte comparison.
            if (object.Equals(newChunk, Chunk)) return true;
            if (newChunk == null || Chunk == null) return false;
            if (!newChunk.Size.Equals(Chunk.Size) || !newChunk.PixelFormat.Equals(Chunk.PixelFormat)) return false;
            Bitmap bp1 = newChunk as Bitmap;
            Bitmap bp2 = Chunk as Bitmap;
            if (bp1 == null || bp2 == null) return false;

            // For a 136×76 tile at 32 bits per pixel this is 136 × 76 × 4 = 41,344 bytes.
            int bytes = newChunk.Width * newChunk.Height * (Image.GetPixelFormatSize(newChunk.PixelFormat) / 8);

            Boolean result = true;
            Byte[] b1bytes = new Byte[bytes];
            Byte[] b2bytes = new Byte[bytes];
            System.Drawing.Imaging.BitmapData bmd_new = bp1.LockBits(new Rectangle(0, 0, bp1.Width, bp1.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bp1.PixelFormat);
            System.Drawing.Imaging.BitmapData bmd_chunk = bp2.LockBits(new Rectangle(0, 0, bp2.Width, bp2.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bp2.PixelFormat);
            System.Runtime.InteropServices.Marshal.Copy(bmd_new.Scan0, b1bytes, 0, bytes);
            System.Runtime.InteropServices.Marshal.Copy(bmd_chunk.Scan0, b2bytes, 0, bytes);
            for (int n = 0; n < bytes; ++n)
            {
                if (b1bytes[n] != b2bytes[n])
                {
                    result = false;
                    break;
                }
            }
            // Both locks are released after the raw bytes have been copied out and compared.
            bp1.UnlockBits(bmd_new);
            bp2.UnlockBits(bmd_chunk);


            return result;
        }

        public byte[] RetrieveImageBytes(bool ClearRefresh = true)
        {
            if(ClearRefresh)
                NeedsRefresh = false;
            return ChunkBytes;
        }

        public void Dispose()
        {
            if(_Hasher != null)
                _Hasher.Dispose();
            _ChunkBytes = null;

            if(_Chunk != null)
                _Chunk.Dispose();

            _Chunk = null;
        }
    }
}

/*
 * Divides each captured frame into a fixed 10×10 grid of ImageChunk tiles that persist between
 * calls, so each tile remembers its last image. GenerateChunkBuffer crops every cell from the
 * source and lets that cell's tile decide whether the pixels changed. It returns only the changed
 * cells, as serializable chunks.
 */
using MeetingRoomClientModel.Models.DataPackets;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MeetingRoomClientModel.Models
{
    public class Splitter
    {

        private readonly int WIDTH;
        private readonly int HEIGHT;
        private readonly int pxx;
        private readonly int pxy;
        private ImageChunk[][] chunks;

        public Splitter(int width, int height)
        {
            WIDTH = width;
            HEIGHT = height;
            // Integer division drops any remainder. A 1366-pixel width gives 136-pixel tiles, so
            // the rightmost 6 pixel columns are never captured.
            pxx = WIDTH / Constants.CHUNKS_PER_SIDE;
            pxy = HEIGHT / Constants.CHUNKS_PER_SIDE;
            chunks = new ImageChunk[Constants.CHUNKS_PER_SIDE][];
            for(int i = 0; i < Constants.CHUNKS_PER_SIDE; ++i)
            {
                chunks[i] = new ImageChunk[Constants.CHUNKS_PER_SIDE];
                for(int j = 0; j < Constants.CHUNKS_PER_SIDE; ++j)
                {
                    chunks[i][j] = new ImageChunk();
                }
            }
            
        }
        
        

        public SerializableImageChunk[] GenerateChunkBuffer(Bitmap src, bool forceUpdate = false)
        {
            List<SerializableImageChunk> changes = new List<SerializableImageChunk>();



            for (int i = 0; i < Constants.CHUNKS_PER_SIDE; ++i)
            {
                for (int j = 0; j < Constants.CHUNKS_PER_SIDE; ++j)
                {
                    // Here j is the grid column and i the row, and tiles are stored as
                    // chunks[column][row].
                    var cellImage = src.Clone(new Rectangle(j * pxx, i * pxy, pxx, pxy), src.PixelFormat);

                    if (chunks[j][i].TryUpdateImage(cellImage, forceUpdate))
                    {
                        // The bytes are copied so that the returned chunk keeps its own array,
                        // separate from the tile's cache.
                        byte[] temp = new byte[chunks[j][i].ChunkBytes.Length];
                        chunks[j][i].ChunkBytes.CopyTo(temp, 0);
                        changes.Add(new SerializableImageChunk(j, i,pxx, pxy, temp));
                    }
                    // A tile that keeps its image does not take the copy, so it is released here.
                    else
                        cellImage.Dispose();
                }
            }
            return changes.ToArray();
        }
    }
}

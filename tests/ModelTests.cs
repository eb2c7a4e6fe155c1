/*
 * Unit tests of the model classes. They cover the splitter's detection of changed tiles, tile
 * hashing after another tile is disposed, which ratio DimensionSet.Min chooses, and the tick count
 * of the timer.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using MeetingRoomClientModel.Models;
using Xunit;

namespace MeetingRoomClient.Tests {
	public class ModelTests {
		[Fact]
		public void SplitterReturnsOnlyTheTilesThatChanged() {
			var splitter = new Splitter(200, 100);
			var frame = new Bitmap(200, 100, PixelFormat.Format32bppRgb);
			using (var g = Graphics.FromImage(frame)) g.Clear(Color.White);
			// A 200 by 100 frame in tiles of 20 by 10 gives 10 columns by 10 rows, that is 100
			// tiles. The first call returns them all, and a repeat with the same pixels returns
			// none.
			Assert.Equal(100, splitter.GenerateChunkBuffer(frame).Length);
			Assert.Empty(splitter.GenerateChunkBuffer(frame));

			// A square inside the tile at column 3, row 2 (tiles are 20 by 10 pixels).
			using (var g = Graphics.FromImage(frame)) g.FillRectangle(Brushes.Black, 62, 22, 5, 5);
			var changed = splitter.GenerateChunkBuffer(frame).Single();
			// The square covers x 62 to 66 and y 22 to 26, so it lies in column 62 / 20 = 3 and
			// row 22 / 10 = 2; pxx and pxy carry the tile's size.
			Assert.Equal(new[] { 3, 2, 20, 10 }, new[] { changed.posx, changed.posy, changed.pxx, changed.pxy });
			Assert.NotEmpty(changed.imgData);

			// Passing true is expected to return all 100 tiles even though nothing changed.
			Assert.Equal(100, splitter.GenerateChunkBuffer(frame, true).Length);
		}

		[Fact]
		public void DisposingOneTileLeavesTheOthersHashing() {
			var tiles = new[] { new ImageChunk(), new ImageChunk() };
			foreach (var tile in tiles) tile.TryUpdateImage(new Bitmap(4, 4, PixelFormat.Format32bppRgb));
			tiles[0].Dispose();
			Assert.Equal(MD5.Create().ComputeHash(tiles[1].ChunkBytes), tiles[1].ChunkHash);
		}

		[Fact]
		public void DimensionSetMinTakesTheCloserRatioAndTheSecondOnTies() {
			var wide = new DimensionSet(1.7777, 1366, 768, 1.7778);
			var square = new DimensionSet(1.3333, 1024, 768, 1.7778);
			// 1.7777 is 0.0001 from 1.7778 while 1.3333 is 0.4445 away, so wide is expected in
			// either argument order.
			Assert.Same(wide, DimensionSet.Min(square, wide));
			Assert.Same(wide, DimensionSet.Min(wide, square));
			var tie = new DimensionSet(1.7777, 1366, 768, 1.7778);
			// At an equal distance, the second argument is returned.
			Assert.Same(tie, DimensionSet.Min(wide, tie));
		}

		[Fact]
		public void TimerCountsTicksAndResetRestartsTheCount() {
			var timer = new TimerConstruct(20);
			var ticks = new List<int>();
			timer.Ticked += (sender, e) => { lock (ticks) ticks.Add(e.currentTicks); };
			timer.Start();
			Wait.For(() => ticks.Count >= 3);
			timer.Reset();
			Thread.Sleep(100);
			lock (ticks) {
				Assert.Equal(new[] { 1, 2, 3 }, ticks.Take(3));
				ticks.Clear();
			}
			timer.Start();
			Wait.For(() => ticks.Count >= 1);
			timer.Stop();
			// After Reset and Start, the count starts again at 1.
			Assert.Equal(1, ticks[0]);
		}
	}
}

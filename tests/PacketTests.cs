/*
 * Serialization tests for the data packets. Each type written with ToByteArray and read back with
 * FromByteArray keeps its fields. CustomerDataToByteArray drops the pid and the credentials.
 * FromByteArray throws when the bytes end before what its counts call for.
 */
using System;
using System.Linq;
using MeetingRoomClientModel.Models.DataPackets;
using Xunit;

namespace MeetingRoomClient.Tests {
	public class PacketTests {
		/// <summary>
		/// Writes the packet and reads the bytes into a new T, so each check below covers one full
		/// round trip.
		/// </summary>
		private static T ReadBack<T>(DataPacket written) where T : DataPacket, new() {
			var read = new T();
			read.FromByteArray(written.ToByteArray());
			return read;
		}

		[Fact]
		public void EachPacketReadsBackWhatItWrites() {
			var chunks = new[] {
				new SerializableImageChunk(1, 2, 136, 76, new byte[] { 1, 2, 3 }),
				new SerializableImageChunk(9, 9, 136, 76, new byte[] { 4, 5 })
			};
			// The key holds a non-ASCII character, so the round trip is not limited to plain ASCII
			// text.
			var image = ReadBack<ImageUpdatePacket>(new ImageUpdatePacket(7, "123456789", chunks, 42, true, 1366, 768, "kéy"));
			Assert.Equal(new object[] { 7, "123456789", 42, true, 1366, 768, "kéy", 2 },
				new object[] { image.pid, image.accessCode, image.chunkNumber, image.isForce, image.Width, image.Height, image.accessKey, image.newChunks.Length });
			Assert.Equal(new object[] { 9, 9, 136, 76 }, new object[] { image.newChunks[1].posx, image.newChunks[1].posy, image.newChunks[1].pxx, image.newChunks[1].pxy });
			Assert.Equal(new byte[] { 4, 5 }, image.newChunks[1].imgData);

			// The constructor takes the key before the code, while the check lists the code before
			// the key.
			var cursor = ReadBack<CursorUpdatePacket>(new CursorUpdatePacket(10, 20, 7, 3, "key", "code"));
			Assert.Equal(new object[] { 10, 20, 7, 3, "code", "key" },
				new object[] { cursor.x, cursor.y, cursor.pid, cursor.updateNumber, cursor.accessCode, cursor.accessKey });

			var end = ReadBack<EndOfStreamPacket>(new EndOfStreamPacket(7, "key", "code"));
			Assert.Equal(new object[] { 7, "code", "key" }, new object[] { end.pid, end.accessCode, end.accessKey });

			Assert.Equal(5, ReadBack<HeartBeatPacket>(new HeartBeatPacket(5)).NumWatchers);

			var key = new string('k', 64);
			var auth = new AuthDataPacket("123456789", key);
			// The expected 4 + 9 + 64 = 77 bytes leaves one byte for each character of the code
			// and key, plus a single 4-byte value.
			Assert.Equal(4 + 9 + 64, auth.ToByteArray().Length);
			auth = ReadBack<AuthDataPacket>(auth);
			Assert.Equal(new[] { "123456789", key }, new[] { auth.AccessCode, auth.AccessKey });
		}

		[Fact]
		public void CustomerDataLeavesOutTheCredentials() {
			var cursor = new CursorUpdatePacket(10, 20, 7, 3, "key", "code").CustomerDataToByteArray();
			// Cursor customer data is four 4-byte ints, 16 bytes in all: the type, x 10, y 20 and
			// update number 3. The pid 7 and both strings are absent.
			Assert.Equal(new[] { (int)PacketType.CursorUpdate, 10, 20, 3 }, Enumerable.Range(0, 4).Select(i => BitConverter.ToInt32(cursor, i * 4)));
			Assert.Equal(16, cursor.Length);

			var chunk = new SerializableImageChunk(1, 2, 3, 4, new byte[] { 9 });
			var image = new ImageUpdatePacket(7, "code", new[] { chunk }, 42, true, 1366, 768, "key").CustomerDataToByteArray();
			var chunkBytes = chunk.ToByteArray();
			// Image customer data starts with six ints: the type, chunk number 42, width, height,
			// chunk count 1 and the chunk's byte length. From byte 24 come the chunk's own bytes.
			Assert.Equal(new[] { (int)PacketType.ImageUpdate, 42, 1366, 768, 1, chunkBytes.Length }, Enumerable.Range(0, 6).Select(i => BitConverter.ToInt32(image, i * 4)));
			Assert.Equal(chunkBytes, image.Skip(24));
		}

		[Fact]
		public void ReadingRefusesCountsPastTheEnd() {
			var end = new EndOfStreamPacket(7, "key", "code").ToByteArray();
			Assert.Throws<ArgumentOutOfRangeException>(() => new EndOfStreamPacket().FromByteArray(end.Take(end.Length - 1).ToArray()));
			// The same throw is expected for an auth packet whose key has 5 characters instead of
			// the 64 used above.
			Assert.Throws<ArgumentOutOfRangeException>(() => new AuthDataPacket().FromByteArray(new AuthDataPacket("123456789", "short").ToByteArray()));

			var image = new ImageUpdatePacket(7, "code", new SerializableImageChunk[0], 1, false, 10, 10, "key").ToByteArray();
			// The chunk count is the last int; 2 chunks need at least 8 more bytes than the 4 there are.
			BitConverter.GetBytes(2).CopyTo(image, image.Length - 4);
			// The four added bytes leave room for one more 4-byte value after the count, which is
			// not enough for two chunks.
			var withFourBytes = image.Concat(new byte[4]).ToArray();
			Assert.Throws<ArgumentOutOfRangeException>(() => new ImageUpdatePacket().FromByteArray(withFourBytes));
		}
	}
}

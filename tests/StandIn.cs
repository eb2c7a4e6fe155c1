/*
 * Test helpers: the stand-in session server on a free loopback port, with MEETINGROOM_SERVER
 * pointed at it and a viewer's watch of a code; and waiting for a condition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MeetingRoomServer;
using Xunit;

namespace MeetingRoomClient.Tests {
	internal sealed class StandIn : IDisposable {
		private readonly SessionServer server;
		private readonly HttpClient viewers = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
		/// <summary>
		/// Held so that no watch is collected, and its connection closed, while the test runs.
		/// </summary>
		private readonly List<Task<Stream>> watches = new List<Task<Stream>>();
		public readonly string Url;

		public StandIn(string minVersion = "1.0.0.0") {
			var port = FreePort();
			Url = "http://127.0.0.1:" + port;
			server = new SessionServer(port, new Version(minVersion));
			server.Start();
			Environment.SetEnvironmentVariable("MEETINGROOM_SERVER", Url);
		}

		/// <summary>
		/// Points MEETINGROOM_SERVER at a loopback port where nothing listens.
		/// </summary>
		public static void PointAtNoServer() {
			Environment.SetEnvironmentVariable("MEETINGROOM_SERVER", "http://127.0.0.1:" + FreePort());
		}

		private static int FreePort() {
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Opens a viewer's watch of the code, as a stream of length-prefixed packets. The stand-in
		/// counts the viewer at once; the stream comes with the first packet.
		/// </summary>
		public Task<Stream> Watch(string code) {
			var watch = viewers.GetAsync(Url + "/Watch/" + code + "/", HttpCompletionOption.ResponseHeadersRead)
				.ContinueWith(response => response.Result.Content.ReadAsStreamAsync().Result);
			watches.Add(watch);
			return watch;
		}

		/// <summary>
		/// Reads the next forwarded packet's type, or null when the watch has ended.
		/// </summary>
		public static int? NextPacketType(Stream watch) {
			var length = ReadExactly(watch, 4);
			if (length == null) return null;
			var packet = ReadExactly(watch, BitConverter.ToInt32(length, 0));
			return packet == null ? (int?)null : BitConverter.ToInt32(packet, 0);
		}

		private static byte[] ReadExactly(Stream stream, int count) {
			var buffer = new byte[count];
			for (int read = 0, n; read < count; read += n)
				if ((n = stream.Read(buffer, read, count - read)) == 0) return null;
			return buffer;
		}

		public void Dispose() {
			viewers.Dispose();
			server.Dispose();
		}
	}

	internal static class Wait {
		public static void For(Func<bool> condition, int seconds = 15) {
			var deadline = DateTime.Now.AddSeconds(seconds);
			while (!condition() && DateTime.Now < deadline) Thread.Sleep(50);
			Assert.True(condition(), "timed out");
		}
	}
}

/*
 * Stand-in for the session server, which can't be had here: not the real server. It listens on
 * 127.0.0.1 and answers the /Core/... posts that API.cs sends, using the library's own packets.
 * Viewers watch a stream with GET /Watch/{code}/: the response stays open and each image or cursor
 * packet for that code is written to it as a 4-byte length followed by its customer bytes.
 *
 * Start: MeetingRoomServer.exe PORT [--min-version 1.0.0.0]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MeetingRoomClientModel;
using MeetingRoomClientModel.Models.DataPackets;

namespace MeetingRoomServer {
	public class SessionServer : IDisposable {
		private class Session {
			public int Id;
			public string Code;
			public string Key;
			public readonly List<HttpListenerResponse> Viewers = new List<HttpListenerResponse>();
		}

		private readonly HttpListener listener = new HttpListener();
		private readonly Version minVersion;
		private readonly Dictionary<int, Session> streams = new Dictionary<int, Session>();
		private readonly RandomNumberGenerator random = RandomNumberGenerator.Create();
		private int lastId;

		public SessionServer(int port, Version minVersion) {
			this.minVersion = minVersion;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public static void Main(string[] args) {
			var minVersion = new Version(args.Length > 2 && args[1] == "--min-version" ? args[2] : "1.0.0.0");
			using (var server = new SessionServer(int.Parse(args[0]), minVersion)) {
				server.Start();
				Console.WriteLine("Stand-in session server on http://127.0.0.1:{0}/, minimum version {1}", args[0], minVersion);
				Thread.Sleep(Timeout.Infinite);
			}
		}

		public void Start() {
			listener.Start();
			Task.Run(async () => {
				while (listener.IsListening) {
					HttpListenerContext context;
					try {
						context = await listener.GetContextAsync().ConfigureAwait(false);
					} catch (Exception) {
						return;
					}
					var _ = Task.Run(() => Serve(context));
				}
			});
		}

		public void Dispose() {
			listener.Close();
		}

		private void Serve(HttpListenerContext context) {
			var path = context.Request.Url.AbsolutePath;
			try {
				if (context.Request.HttpMethod == "GET" && path.StartsWith("/Watch/")) {
					Watch(path.Substring("/Watch/".Length).TrimEnd('/'), context.Response);
					return;
				}
				byte[] body;
				using (var mem = new MemoryStream()) {
					context.Request.InputStream.CopyTo(mem);
					body = mem.ToArray();
				}
				Reply(context.Response, Answer(path, body));
			} catch (Exception e) {
				Console.WriteLine("{0}: {1}", path, e.Message);
				context.Response.StatusCode = 400;
				context.Response.Close();
			}
		}

		private byte[] Answer(string path, byte[] body) {
			switch (path) {
				case "/Core/CheckVersion/":
					return new[] { (byte)(new Version(Encoding.UTF8.GetString(body)) >= minVersion ? 1 : 0) };
				case "/Core/RegisterStreamer/":
					lock (streams) {
						var stream = new Session { Id = ++lastId };
						streams.Add(stream.Id, stream);
						Console.WriteLine("Registered {0} as stream {1}", Encoding.UTF8.GetString(body), stream.Id);
						return BitConverter.GetBytes(stream.Id);
					}
				case "/Core/RetrieveCode/":
					lock (streams) {
						Session stream;
						if (!streams.TryGetValue(BitConverter.ToInt32(body, 0), out stream))
							return new AuthDataPacket("ERR_XSTRM", new string('0', 64)).ToByteArray();
						stream.Code = RandomText("0123456789", 9);
						stream.Key = RandomText("0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ", 64);
						return new AuthDataPacket(stream.Code, stream.Key).ToByteArray();
					}
				case "/Core/HeartBeat/":
					lock (streams) {
						Session stream;
						streams.TryGetValue(BitConverter.ToInt32(body, 0), out stream);
						return new HeartBeatPacket(stream == null ? 0 : stream.Viewers.Count).ToByteArray();
					}
				case "/Core/UpdateImage/":
					var image = new ImageUpdatePacket();
					image.FromByteArray(body);
					return Forward(image.pid, image.accessCode, image.accessKey, image.CustomerDataToByteArray());
				case "/Core/UpdateCursor/":
					var cursor = new CursorUpdatePacket();
					cursor.FromByteArray(body);
					return Forward(cursor.pid, cursor.accessCode, cursor.accessKey, cursor.CustomerDataToByteArray());
				case "/Core/EndSession/":
					var end = new EndOfStreamPacket();
					end.FromByteArray(body);
					lock (streams) {
						var stream = Find(end.pid, end.accessCode, end.accessKey);
						if (stream == null) return Constants.KNFE;
						streams.Remove(stream.Id);
						foreach (var viewer in stream.Viewers) lock (viewer) viewer.Close();
						Console.WriteLine("Stream {0} ended", stream.Id);
						return Constants.DONE;
					}
				default:
					throw new ArgumentException("unknown path");
			}
		}

		private Session Find(int pid, string code, string key) {
			Session stream;
			if (streams.TryGetValue(pid, out stream) && stream.Code == code && stream.Key == key)
				return stream;
			return null;
		}

		private byte[] Forward(int pid, string code, string key, byte[] customerData) {
			Session stream;
			List<HttpListenerResponse> viewers;
			lock (streams) {
				stream = Find(pid, code, key);
				if (stream == null) return Constants.KNFE;
				viewers = stream.Viewers.ToList();
			}
			var frame = BitConverter.GetBytes(customerData.Length).Concat(customerData).ToArray();
			foreach (var viewer in viewers) {
				try {
					lock (viewer) {
						viewer.OutputStream.Write(frame, 0, frame.Length);
						viewer.OutputStream.Flush();
					}
				} catch (Exception) {
					// The viewer went away: it no longer counts.
					lock (streams) stream.Viewers.Remove(viewer);
				}
			}
			return Constants.DONE;
		}

		private void Watch(string code, HttpListenerResponse response) {
			lock (streams) {
				var stream = streams.Values.FirstOrDefault(s => s.Code == code);
				if (stream == null) {
					response.StatusCode = 404;
					response.Close();
					return;
				}
				response.SendChunked = true;
				response.ContentType = "application/octet-stream";
				stream.Viewers.Add(response);
			}
		}

		private void Reply(HttpListenerResponse response, byte[] body) {
			response.ContentType = "application/octet-stream";
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}

		private string RandomText(string alphabet, int length) {
			var bytes = new byte[length];
			random.GetBytes(bytes);
			return new string(bytes.Select(b => alphabet[b % alphabet.Length]).ToArray());
		}
	}
}

/*
 * Each server endpoint is wrapped as an awaitable call. The call turns a value or packet into
 * bytes, posts it through Request.SendAsync and decodes the byte reply. SendAsync returns null
 * instead of throwing when a request fails; HeartBeat and CheckVersion check for that null.
 */
using System;
using System.Net.Http;
using MeetingRoomClientModel.Models.DataPackets;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

namespace MeetingRoomClientModel {
	public static class API {
		#region Specialized requests

		/// <summary>
		/// Sends the entry assembly's version as UTF-8 text and reads the first reply byte, where
		/// nonzero means true. No reply counts as false, which Core treats as out of date.
		/// </summary>
		internal static async Task<bool> CheckVersion() {
			string currentVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();

			var outPayload = Encoding.UTF8.GetBytes(currentVersion);

			byte[] response = await new Request("/CheckVersion/", outPayload).SendAsync().ConfigureAwait(false);

			return response != null && Convert.ToBoolean(response[0]);
		}

		/// <summary>
		/// Sends the Windows account name with a fixed domain prefix removed. The stream identifier
		/// is read from the first four reply bytes.
		/// </summary>
		internal static async Task<int> Register() {
			string username = WindowsIdentity.GetCurrent().Name.Replace("YPCMEDIA\\", "");
			var outPayload = Encoding.UTF8.GetBytes(username);

			byte[] response = await new Request("/RegisterStreamer/", outPayload).SendAsync().ConfigureAwait(false);

			return BitConverter.ToInt32(response, 0);
		}

		/// <summary>
		/// streamIdentifier must have a value, because .Value throws on null.
		/// </summary>
		internal static async Task<AuthDataPacket> RetrieveCode(int? streamIdentifier) {
			byte[] outPayload = BitConverter.GetBytes(streamIdentifier.Value);

			byte[] response = await new Request("/RetrieveCode/", outPayload).SendAsync().ConfigureAwait(false);

			var adp = new AuthDataPacket();
			adp.FromByteArray(response);
			return adp;
		}

		/// <summary>
		/// If the request fails, this returns the count already shown in the control window, so a
		/// failed beat keeps the last value instead of dropping to zero.
		/// </summary>
		internal static async Task<int?> HeartBeat(int? streamIdentifier) {
			byte[] outPayload = BitConverter.GetBytes(streamIdentifier.Value);

			byte[] response = await new Request("/HeartBeat/", outPayload).SendAsync().ConfigureAwait(false);
			if (response != null) {
				var hbp = new HeartBeatPacket();
				hbp.FromByteArray(response);
				return hbp.NumWatchers;
			} else return VMs.ControlWindowVM.NumViewers;
		}

		internal static async Task SendImageUpdate(ImageUpdatePacket iup) {
			byte[] outPayload = iup.ToByteArray();
			await new Request("/UpdateImage/", outPayload).SendAsync().ConfigureAwait(false);
		}

		internal static async Task SendCursorUpdate(CursorUpdatePacket cup) {
			byte[] outPayload = cup.ToByteArray();
			await new Request("/UpdateCursor/", outPayload).SendAsync().ConfigureAwait(false);
		}

		internal static async Task EndSession(EndOfStreamPacket eosp) {
			byte[] outPayload = eosp.ToByteArray();
			await new Request("/EndSession/", outPayload).SendAsync().ConfigureAwait(false);
		}

		#endregion
		/// <summary>
		/// Path is given with both slashes, so "/HeartBeat/" becomes SERVER + "/Core/HeartBeat/".
		/// </summary>
		public class Request {
			private readonly string Path;
			private readonly byte[] Payload;

			public Request(string Path, byte[] Payload) {
				this.Path = Constants.SERVER + "/Core" + Path;
				this.Payload = Payload;
			}

			/// <summary>
			/// Asynchronously sends the request to the server.
			/// </summary>
			/// <returns>An awaitable task.</returns>
			public async Task<byte[]> SendAsync() {
				try {
					using (var client = new HttpClient()) {
						HttpContent content = new ByteArrayContent(Payload);
						content.Headers.Add("Content-Type", "application/octet-stream");
						client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/octet-stream"));

						using (var response = await client.PostAsync(Path, content)) {
							return await response.Content.ReadAsByteArrayAsync();
						}
					}
				} catch (Exception e) {
					// Any network, HTTP or read failure ends up as a null result.
					return null;
				}
			}
		}
	}
}

/*
 * Holds the shared settings: server endpoints, capture and idle timing, the chunk grid size and
 * two fixed byte markers. The environment variable MEETINGROOM_SERVER, when set, replaces SERVER.
 */
namespace MeetingRoomClientModel {
	public static class Constants {
		public static string SERVER { get { return System.Environment.GetEnvironmentVariable("MEETINGROOM_SERVER") ?? "https://my.ypcmeeting.com"; } }
		public const string WSS = "wss://my.ypcmeeting.com/ws";

		public const int SNAPSHOT_TIMEOUT = 100; // ms
		public const int NOSTREAM_COUNTDOWN = 60;
		/// <summary>
		/// 900 seconds without viewers, which is fifteen minutes.
		/// </summary>
		public const int NOSTREAM_TIMEOUT_SECONDS = 900;

		public const int CHUNKS_PER_SIDE = 10;

		public static readonly byte[] DONE = new byte[] { 68, 79, 78, 69 };
		public static readonly byte[] KNFE = new byte[] { 75, 78, 70, 69 };
	}
}

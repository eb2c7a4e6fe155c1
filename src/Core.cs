/*
 * Runs the whole session. A background load checks the version, registers the machine, records the
 * screen size and builds the workers, then shows the control window. StartCapture fetches the
 * access code and key that every later packet carries, then starts the image worker, which in turn
 * starts the cursor and heartbeat workers. All state lives in static fields shared by these
 * workers, so loading must finish before StartCapture. StopCapture cancels the workers, reports
 * the end of the session and closes the windows.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using MeetingRoomClientModel.Models;
using System.Diagnostics;
using MeetingRoomClientModel.Models.DataPackets;
using MeetingRoomClientModel.ViewModels;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;

namespace MeetingRoomClientModel {
	public static class Core {
		/// <summary>
		/// Created once in the static constructor, it runs BackgroundLoad off the UI thread.
		/// </summary>
		private static BackgroundWorker bgw;
		private static Image cursorImg;

		#region Image Size Definitions

		/// <summary>
		/// Standard screen dimensions closest to the user's screen ratio.
		/// </summary>
		private static DimensionSet smallest;

		/// <summary>
		/// The smallest width possible.
		/// </summary>
		private static int ScreenWidth { get { return smallest.width; } }
		/// <summary>
		/// The smallest height possible.
		/// </summary>
		private static int ScreenHeight { get { return smallest.height; } }
		/// <summary>
		/// The user's screen resolution.
		/// </summary>
		private static int RealWidth;
		/// <summary>
		/// The user's screen resolution.
		/// </summary>
		private static int RealHeight;

		private static double AspectRatio { get { return ((double)ScreenWidth) / ScreenHeight; } }
		private static Size SendDim { get { return new Size(ScreenWidth, ScreenHeight); } }

		/// <summary>
		/// Writes take effect only while the value is false. Once true, it stays true until
		/// BackgroundLoad resets _IsStreaming directly.
		/// </summary>
		private static bool IsStreaming {
			get { return _IsStreaming; }
			set {
				if (!_IsStreaming) {
					_IsStreaming = value;
				}
			}
		}

		#endregion

		#region Threads and Streaming

		private static BackgroundWorker bgStreamer;
		private static BackgroundWorker bgCursorStreamer;
		private static BackgroundWorker bgHeartBeat;

		private static ImageCodecInfo codec;
		private static EncoderParameters encoderParameters;
		private const long QUALITY = 60L;

		#endregion

		#region Access Code / Dependencies

		/// <summary>
		/// Set by Register during load. Every packet reads its Value, so nothing may send before
		/// registration.
		/// </summary>
		private static int? StreamIdentifier = null;
		private static string AccessCode = null;
		/// <summary>
		/// AccessCode and AccessKey come together from RetrieveCode and are sent in every image,
		/// cursor and end packet.
		/// </summary>
		private static string AccessKey = null;
		private static bool _IsStreaming;
		public static Models.Splitter splitter;

		#endregion

		static Core() {
			bgw = new BackgroundWorker();
			bgw.DoWork += BackgroundLoad;
		}

		public static void Load(string[] args) {
			bgw.RunWorkerAsync();
		}

		#region Initializing

		/// <summary>
		/// Runs startup in order and writes each step to the splash status. If the version check
		/// fails, it stops with the splash still up and the machine unregistered.
		/// </summary>
		private static async void BackgroundLoad(object sender, DoWorkEventArgs e) {
			VMs.SplashVM.RequestShow();
			VMs.SplashVM.LoadStatus = "Unpacking resources...";
			cursorImg = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("MeetingRoomClientModel.Resources.Images.cursor-real.png"));

			_IsStreaming = false;
			StreamIdentifier = null;
			AccessCode = null;

			VMs.SplashVM.LoadStatus = "Checking for update...";
			if (!await API.CheckVersion().ConfigureAwait(false)) {
				VMs.SplashVM.NotifyIsOutOfDate();
				return;
			}
			VMs.SplashVM.LoadStatus = "Registering client...";
			StreamIdentifier = await API.Register().ConfigureAwait(false);
			VMs.SplashVM.LoadStatus = "Brewing coffee with a teapot...";
			// Must run before the Splitter is built, because it sets RealWidth and RealHeight.
			SetScreenSize();

			// The splitter holds image chunks.
			splitter = new Models.Splitter(RealWidth, RealHeight);

			#region Background Streamers

			bgStreamer = new BackgroundWorker() {
				WorkerReportsProgress = false,
				WorkerSupportsCancellation = true
			};
			bgStreamer.DoWork += bgImageStreamer_DoWork;
			bgStreamer.RunWorkerCompleted += delegate {
				IsStreaming = false;
			};

			bgCursorStreamer = new BackgroundWorker() {
				WorkerReportsProgress = false,
				WorkerSupportsCancellation = true
			};
			bgCursorStreamer.DoWork += bgCursorStreamer_DoWork;

			bgHeartBeat = new BackgroundWorker() {
				WorkerReportsProgress = false,
				WorkerSupportsCancellation = true
			};
			bgHeartBeat.DoWork += bgHeartBeat_DoWork;

			#endregion

			PrepEncoder();

			VMs.SplashVM.LoadStatus = "Waiting for websocket connection...";
			// Hides the splash before showing the control window, then closes the splash.
			VMs.SplashVM.RequestHide();
			VMs.ControlWindowVM.RequestShow();
			VMs.SplashVM.RequestClose();
		}

		/// <summary>
		/// Asks the server for the viewer count every five seconds. Zero viewers starts the idle
		/// timer. Any viewer resets both idle timers and hides the prompt. A null count is shown as
		/// zero.
		/// </summary>
		private static async void bgHeartBeat_DoWork(object sender, DoWorkEventArgs e) {
			while (!bgHeartBeat.CancellationPending) {
				int? newViewers = await API.HeartBeat(StreamIdentifier).ConfigureAwait(false);
				if (newViewers != null) {
					if (newViewers == 0) {
						VMs.NoStreamVM.noStreamTimer.Start();
					} else {
						VMs.NoStreamVM.ResetTimers();
						VMs.NoStreamVM.RequestHide();
					}
				} else newViewers = 0;
				VMs.ControlWindowVM.NumViewers = (int)newViewers;
				// Cancellation is checked only once per cycle, so stopping can take up to five
				// seconds.
				Thread.Sleep(5000);
			}
		}

		/// <summary>
		/// Starts the companion workers, then every SNAPSHOT_TIMEOUT milliseconds grabs the screen,
		/// asks the splitter for chunks and posts them as one numbered packet.
		/// </summary>
		private static async void bgImageStreamer_DoWork(object sender, DoWorkEventArgs e) {
			try {
				bgCursorStreamer.RunWorkerAsync();
				bgHeartBeat.RunWorkerAsync();
				new ScreenCapper();
				var sw = new Stopwatch();
				sw.Start();
				var chunkNum = 0;
				uint repNum = 0;
				while (!bgStreamer.CancellationPending) {
					Bitmap bmp = GetPic();
					if (bmp != null) {
						// repNum is incremented before the test, so frames 2, 52, 102 and so on
						// are flagged. The flag goes to both the splitter and the packet.
						var isSnapshot = ++repNum % 50 == 2;
						var chunks = splitter.GenerateChunkBuffer(bmp, isSnapshot);
						bmp.Dispose();
						// An empty chunk buffer sends nothing. chunkNum advances only when a
						// packet is built, so sent packets are numbered without gaps.
						if (chunks.Length > 0) {
							var iup = new ImageUpdatePacket(
								StreamIdentifier.Value,
								AccessCode,
								chunks,
								chunkNum++,
								isSnapshot,
								RealWidth,
								RealHeight,
								AccessKey);

							await API.SendImageUpdate(iup).ConfigureAwait(false);
							// The stopwatch restarts after each sleep, so the logged time covers
							// capturing, splitting and sending this frame only.
							Console.WriteLine("Chunk {0} took {1}ms to send {2} bytes.", iup.chunkNumber, sw.Elapsed.TotalMilliseconds, iup.byteSize);
						}
					}
					Thread.Sleep(Constants.SNAPSHOT_TIMEOUT);
					sw.Restart();
				}
			} catch (Exception ex) {

			}
		}

		/// <summary>
		/// Sends the cursor position about every 10 ms while it is on the screen that holds the
		/// control window. It stops on the image worker's cancellation flag, not its own.
		/// </summary>
		private static async void bgCursorStreamer_DoWork(object sender, DoWorkEventArgs e) {
			var updateNum = 0;
			while (!bgStreamer.CancellationPending) {
				Point cursorPosition = Cursor.Position;
				var currentScreen = Screen.FromHandle(VMs.ControlWindowVM.WindowHandle);
				if (currentScreen.Bounds.Contains(cursorPosition)) {
					// X and Y are taken relative to the screen's top left corner, the same origin
					// GetPic copies from.
					var cup = new CursorUpdatePacket(
						cursorPosition.X - currentScreen.Bounds.Left,
						cursorPosition.Y - currentScreen.Bounds.Top,
						StreamIdentifier.Value,
						++updateNum,
						AccessKey,
						AccessCode);
					await API.SendCursorUpdate(cup).ConfigureAwait(false);
				}
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Using the screens's resultion as provided, calculates the size of the image
		///  which will be sent. Prior to capturing, the image should be resized to that
		///  resolution.
		/// </summary>
		private static void SetScreenSize() {
			// The screen's resolutions.
			var rWidth = Screen.PrimaryScreen.Bounds.Width;
			var rHeight = Screen.PrimaryScreen.Bounds.Height;
			// The screen's AR.
			var arScreen = (double)rWidth / rHeight;

			// This method really isn't very 'smart.' In fact, it's quite stupid.
			//  All it does is take in a user's screen resolution, calculates the
			//  difference between the AR of that screen and three arbitrarily
			//  chosen resolutions, and then chooses whichever one is closest.
			var standardRatios1 = new DimensionSet(1.3333, 1024, 768, arScreen);
			// Example: a 1920x1080 screen has a ratio of 1.7778, and the differences are about
			// 0.444, 0.178 and 0.0001, so 1366x768 wins. A 1280x1024 screen (ratio 1.25) picks
			// 1024x768.
			var standardRatios2 = new DimensionSet(1.6, 1228, 768, arScreen);
			var standardRatios3 = new DimensionSet(1.7777, 1366, 768, arScreen);
			// Min returns its second argument on ties, so equal differences favour the wider set.
			smallest = DimensionSet.Min(standardRatios1, DimensionSet.Min(standardRatios2, standardRatios3));
			// Stores the actual width and height of the screen.
			RealWidth = rWidth;
			RealHeight = rHeight;
		}

		#endregion

		#region Streaming

		/// <summary>
		/// Fetches the code for the registered stream, starts streaming and shows the code in
		/// groups. A null code, or one starting with ERR_XSTRM, throws before any worker starts.
		/// </summary>
		public static async void StartCapture() {
			VMs.ControlWindowVM.PrepCapture();

			VMs.ControlWindowVM.AccessCode = "Retrieving code...";
			var response = await API.RetrieveCode(StreamIdentifier).ConfigureAwait(false);
			AccessCode = response.AccessCode;
			AccessKey = response.AccessKey;
			if (AccessCode == null) {
				throw new NullReferenceException("Code returned was null.");
			} else if (AccessCode.StartsWith("ERR_XSTRM")) {
				throw new Exception(AccessCode);
			}

			StartStream();

			var formatted = new StringBuilder();
			// For example, 123456789 shows as "Code: 123-456-789". The code needs at least six
			// characters or Substring throws.
			formatted.Append("Code: ").Append(AccessCode.Substring(0, 3)).Append("-").Append(AccessCode.Substring(3, 3)).Append("-").Append(AccessCode.Substring(6));

			VMs.ControlWindowVM.AccessCode = formatted.ToString();
		}

		private static void StartStream() {
			// RunWorkerAsync throws if the worker is still busy from an earlier stream.
			bgStreamer.RunWorkerAsync();
			IsStreaming = true;
		}

		/// <summary>
		/// Only an active stream is cancelled and reported to the server. The heartbeat is always
		/// cancelled and both windows always asked to close, so this is also the exit path before
		/// any capture.
		/// </summary>
		public static async void StopCapture() {
			if (IsStreaming) {
				bgStreamer.CancelAsync();
				await API.EndSession(new EndOfStreamPacket(StreamIdentifier.Value, AccessKey, AccessCode)).ConfigureAwait(false);
				VMs.NoStreamVM.Shutdown();
			}
			bgHeartBeat.CancelAsync();
			VMs.ControlWindowVM.RequestClose();
			VMs.NoStreamVM.RequestClose();
		}
		#endregion

		#region Image Methods

		public static void ContinueStreaming() {
			VMs.NoStreamVM.ResetTimers();
			VMs.NoStreamVM.RequestHide();
		}

		/// <summary>
		/// Copies the whole screen holding the control window into a 32-bit RGB bitmap (libgdiplus
		/// gives no Graphics for 16-bit RGB555). Any failure returns null, which the capture loop
		/// skips.
		/// </summary>
		private static Bitmap GetPic() {
			try {
				var currentScreen = Screen.FromHandle(VMs.ControlWindowVM.WindowHandle);
				var toSend = new Bitmap(currentScreen.Bounds.Width, currentScreen.Bounds.Height, PixelFormat.Format32bppRgb);

				using (var g = Graphics.FromImage(toSend)) {
					g.CopyFromScreen(currentScreen.Bounds.X, currentScreen.Bounds.Y, 0, 0, toSend.Size);
					return toSend;
				}
			} catch (Exception e) {
				return null;
			}

		}

		private static void PrepEncoder() {
			codec = GetEncoder(ImageFormat.Jpeg);
			encoderParameters = new EncoderParameters(1);

			encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, QUALITY);
		}

		/// <summary>
		/// Returns the first codec whose format GUID matches, or null if none does.
		/// </summary>
		private static ImageCodecInfo GetEncoder(ImageFormat format) {
			foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageDecoders()) {
				if (codec.FormatID == format.Guid) {
					return codec;
				}
			}
			return null;
		}
		#endregion
	}
}

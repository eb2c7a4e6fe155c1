using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MeetingRoomClientModel;
using MeetingRoomClientModel.Models.DataPackets;
using Xunit;

namespace MeetingRoomClient.Tests {
	/// <summary>
	/// Runs the client program's Main against the stand-in, one run a test, since Core keeps its
	/// state in static fields. Every run takes the same UI thread: Mono's Windows Forms ends only
	/// the first thread's message loop that has no main form.
	/// </summary>
	public class ClientTests : IDisposable {
		/// <summary>
		/// Actions queued here run one at a time on a single STA background thread, so the next
		/// Main starts only after the previous run's message loop has returned.
		/// </summary>
		private static readonly BlockingCollection<Action> uiThreadRuns = StartUiThread();
		private readonly StandIn server;
		private readonly ManualResetEventSlim programEnded = new ManualResetEventSlim();

		public ClientTests() {
			server = new StandIn();
		}

		private static BlockingCollection<Action> StartUiThread() {
			var runs = new BlockingCollection<Action>();
			var thread = new Thread(() => {
				foreach (var run in runs.GetConsumingEnumerable()) run();
			}) { IsBackground = true };
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			return runs;
		}

		private void StartProgram() {
			// Cleared so that the wait below sees this run's prompt, not the last test's; Main
			// creates it after Splash and ControlWindow, so by then all three exist.
			Program.NoStream = null;
			uiThreadRuns.Add(() => {
				Program.Main(new string[0]);
				programEnded.Set();
			});
			Wait.For(() => Program.NoStream != null);
		}

		private void LoadProgram() {
			StartProgram();
			Wait.For(() => Ui(() => Program.ControlWindow.Visible));
		}

		private T Ui<T>(Func<T> read) {
			// The idle prompt serves for marshalling because ViewForm creates each handle in its
			// constructor, so Invoke works while the prompt is hidden.
			return (T)Program.NoStream.Invoke(read);
		}

		private void Ui(Action action) {
			Program.NoStream.Invoke(action);
		}

		/// <summary>
		/// Presses Start and returns the code that the control window shows.
		/// </summary>
		private string StartSharing() {
			Ui(() => Program.ControlWindow.StartButton.PerformClick());
			Match shown = null;
			Wait.For(() => (shown = Regex.Match(Ui(() => Program.ControlWindow.AccessCode.Text), @"^Code: (\d{3})-(\d{3})-(\d{3})$")).Success);
			return shown.Groups[1].Value + shown.Groups[2].Value + shown.Groups[3].Value;
		}

		private void StopProgram() {
			Ui(() => Program.ControlWindow.StopButton.PerformClick());
			Assert.True(ProgramEnds());
		}

		private bool ProgramEnds() {
			return programEnded.Wait(15000);
		}

		public void Dispose() {
			// This applies only when Main started and has not yet returned; ExitThread on the UI
			// thread ends that run's loop, which frees the shared thread for the next test.
			if (Program.NoStream != null && !programEnded.IsSet) Ui(Application.ExitThread);
			server.Dispose();
		}

		[Fact]
		public void LoadingEndsWithTheControlWindowShown() {
			LoadProgram();
			Assert.True(Program.Splash.IsDisposed);
			Assert.Equal("Viewers: 0", Ui(() => Program.ControlWindow.Viewers.Text));
			StopProgram();
		}

		[Fact]
		public void OutOfDateVersionStopsAtTheSplashsNotice() {
			using (new StandIn("999.0.0.0")) {
				StartProgram();
				Wait.For(() => Ui(() => Program.Splash.Status.Text).Contains("out of date"));
				Assert.False(Ui(() => Program.ControlWindow.Visible));
				Ui(() => Program.Splash.Close());
				Assert.True(ProgramEnds());
			}
		}

		[Fact]
		public void StartSendsImageAndCursorPacketsForTheShownCode() {
			LoadProgram();
			var code = StartSharing();
			Assert.False(Ui(() => Program.ControlWindow.StartButton.Enabled));
			var watch = server.Watch(code);
			var types = new HashSet<int?>();
			// Reading waits on watch.Result on a worker task, since the watch's stream arrives
			// only with the first forwarded packet.
			var reading = Task.Run(() => {
				while (!(types.Contains((int)PacketType.ImageUpdate) && types.Contains((int)PacketType.CursorUpdate)))
					types.Add(StandIn.NextPacketType(watch.Result));
			});
			// Moving the window changes the screen, so that an image packet follows.
			Ui(() => Program.ControlWindow.Left += 100);
			Assert.True(reading.Wait(15000));
			StopProgram();
		}

		[Fact]
		public void ViewerCountFollowsAnOpenWatch() {
			LoadProgram();
			server.Watch(StartSharing());
			Wait.For(() => Ui(() => Program.ControlWindow.Viewers.Text) == "Viewers: 1");
			StopProgram();
		}

		private void Tick(string handler) {
			// Reflection calls the view model's private timer handlers directly, with a null
			// sender and null arguments, so the tests move the idle prompt on without waiting for
			// real timer intervals.
			typeof(MeetingRoomClientModel.ViewModels.VM_NoStream).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(VMs.NoStreamVM, new object[] { null, null });
		}

		[Fact]
		public void IdlePromptCountsDownAndContinueHidesIt() {
			LoadProgram();
			Tick("noStreamTimer_Ticked");
			Wait.For(() => Ui(() => Program.NoStream.Visible));
			Tick("_noStreamCountdown_Ticked");
			Wait.For(() => Ui(() => Program.NoStream.Message.Text).Contains("stops in 59 seconds."));
			Ui(() => Program.NoStream.ContinueButton.PerformClick());
			Wait.For(() => !Ui(() => Program.NoStream.Visible));
			StopProgram();
		}

		[Fact]
		public void IdlePromptThatRunsOutStopsSharing() {
			LoadProgram();
			var watch = server.Watch(StartSharing());
			Tick("noStreamTimer_Ticked");
			while (VMs.NoStreamVM.TimeRemaining > 1) Tick("_noStreamCountdown_Ticked");
			Wait.For(() => Ui(() => Program.NoStream.Message.Text).Contains("stops in 1 second."));
			Tick("_noStreamCountdown_Ticked");
			Tick("_noStreamCountdown_Ticked");
			Assert.True(ProgramEnds());
			Assert.True(Task.Run(() => WatchEnds(watch.Result)).Wait(15000));
		}

		private static void WatchEnds(Stream watch) {
			while (StandIn.NextPacketType(watch) != null) {
			}
		}

		private void AssertSessionEnds(Action endFromTheControlWindow) {
			LoadProgram();
			var watch = server.Watch(StartSharing());
			// One packet is read first, so that sharing is known to reach the viewer before the
			// window is told to end it.
			Assert.NotNull(StandIn.NextPacketType(watch.Result));
			Ui(endFromTheControlWindow);
			Assert.True(Task.Run(() => WatchEnds(watch.Result)).Wait(15000));
			Assert.True(ProgramEnds());
			// This is read without Invoke, because the UI thread's loop has already ended.
			Assert.True(Program.ControlWindow.IsDisposed);
		}

		[Fact]
		public void StopSendsTheEndOfSessionAndClosesTheWindows() {
			AssertSessionEnds(() => Program.ControlWindow.StopButton.PerformClick());
		}

		[Fact]
		public void ClosingTheControlWindowTakesTheSamePath() {
			// ControlForm's OnFormClosing cancels this close and runs the application's close
			// command; the same end of session as Stop is expected.
			AssertSessionEnds(() => Program.ControlWindow.Close());
		}
	}
}

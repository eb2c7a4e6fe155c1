/*
 * Runs the idle prompt in two stages. A long timer fires after NOSTREAM_TIMEOUT_SECONDS, then a
 * one-second countdown from NOSTREAM_COUNTDOWN is shown. Core's heartbeat starts the long timer on
 * zero viewers and resets both timers on any viewer. The prompt's buttons either continue or stop
 * capture.
 */
using System.Windows.Input;
using MeetingRoomClientModel.Models;

namespace MeetingRoomClientModel.ViewModels {
	public class VM_NoStream : ViewModel {
		private ICommand _ContCapCommand;
		private ICommand _StopCapCommand;

		private int _TimeRemaining;
		private string _SRequired;

		private TimerConstruct _noStreamTimer;
		private TimerConstruct _noStreamCountdown;

		public ICommand ContCapCommand {
			get { return _ContCapCommand; }
		}
		public ICommand StopCapCommand {
			get { return _StopCapCommand; }
		}

		public int TimeRemaining {
			get { return _TimeRemaining; }
			set {
				_TimeRemaining = value;
				// Keeps the plural suffix in step, so the view can show "1 second" or "2 seconds".
				if (_TimeRemaining == 1) SRequired = string.Empty;
				else SRequired = "s";
				NotifyPropertyChanged();
			}
		}
		public string SRequired {
			get { return _SRequired; }
			set {
				_SRequired = value;
				NotifyPropertyChanged();
			}
		}

		public TimerConstruct noStreamTimer {
			get { return _noStreamTimer; }
		}

		public VM_NoStream() {
			TimeRemaining = Constants.NOSTREAM_COUNTDOWN;

			_ContCapCommand = new Commands.RelayAsyncCommand(Core.ContinueStreaming);
			_StopCapCommand = new Commands.RelayAsyncCommand(Core.StopCapture);

			_noStreamTimer = new TimerConstruct(Constants.NOSTREAM_TIMEOUT_SECONDS * 1000);
			_noStreamTimer.Ticked += noStreamTimer_Ticked;

			_noStreamCountdown = new TimerConstruct(1000);
			_noStreamCountdown.Ticked += _noStreamCountdown_Ticked;
		}

		private void _noStreamCountdown_Ticked(object sender, TimerConstruct.TickHandlerEventArgs e) {
			// The stop runs on the tick that sees zero, and the value is still decremented
			// afterwards. Starting from 60, that is the 61st tick.
			if (TimeRemaining == 0 && StopCapCommand.CanExecute(null))
				StopCapCommand.Execute(null);
			TimeRemaining--;
		}

		/// <summary>
		/// Hands over from the long timer to the countdown: it resets the long timer, refills the
		/// count, shows the prompt and starts the one-second ticks.
		/// </summary>
		private void noStreamTimer_Ticked(object sender, TimerConstruct.TickHandlerEventArgs e) {
			_noStreamTimer.Reset(false);
			TimeRemaining = Constants.NOSTREAM_COUNTDOWN;
			RequestShow();
			_noStreamCountdown.Start();
		}

		internal void ResetTimers() {
			_noStreamCountdown.Reset(true);
			noStreamTimer.Reset(true);
		}

		internal void Shutdown() {
			_noStreamCountdown.Stop();
			_noStreamTimer.Stop();
			RequestClose();
		}
	}
}

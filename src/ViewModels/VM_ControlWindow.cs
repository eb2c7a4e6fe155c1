/*
 * Backs the control window. Core reads its commands and window handle and writes the viewer count
 * and access code text, and the handle tells Core which screen to capture.
 */
using System;
using System.Windows.Input;

namespace MeetingRoomClientModel.ViewModels {
	public class VM_ControlWindow : ViewModel {

		#region Properties

		private ICommand _StartCaptureCommand;
		private ICommand _StopCaptureCommand;

		private IntPtr _WindowHandle;
		/// <summary>
		/// SetHandle accepts only the first handle it gets and ignores later calls, so Core keeps
		/// using the original window's screen.
		/// </summary>
		private bool SetHandleLatch;

		private int _NumViewers;
		private string _AccessCode;

		public ICommand StartCaptureCommand {
			get { return _StartCaptureCommand; }
		}
		public ICommand StopCaptureCommand {
			get { return _StopCaptureCommand; }
		}
		public IntPtr WindowHandle {
			get { return _WindowHandle; }
			private set { _WindowHandle = value; }
		}

		#endregion

		public VM_ControlWindow() {
			_StartCaptureCommand = new Commands.RelayAsyncCommand(Core.StartCapture);
			_StopCaptureCommand = new Commands.RelayAsyncCommand(Core.StopCapture);

			SetHandleLatch = true;
		}

		public void SetHandle(IntPtr intPtr) {
			if (SetHandleLatch) WindowHandle = intPtr;
			SetHandleLatch = false;
		}

		public int NumViewers {
			get { return _NumViewers; }
			set {
				_NumViewers = value;
				NotifyPropertyChanged();
			}
		}

		public string AccessCode {
			get { return _AccessCode; }
			set {
				_AccessCode = value;
				NotifyPropertyChanged();
			}
		}
		/// <summary>
		/// Raised by Core.StartCapture before the code request, so the view can get ready.
		/// </summary>
		public event EventHandler ShouldPrepCapture;
		public void PrepCapture() {
			var _handler = ShouldPrepCapture;
			if (_handler != null) _handler(this, null);
		}
	}
}

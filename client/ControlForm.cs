/*
 * The control window: shows the access code and the viewer count, and starts and stops sharing.
 * Its close box runs the application's close command once; the window then closes when
 * StopCapture asks it to.
 */
using System.Windows.Forms;
using MeetingRoomClientModel.ViewModels;

namespace MeetingRoomClient {
	internal class ControlForm : ViewForm {
		private readonly VM_ControlWindow viewModel;
		private readonly VM_Application application;
		private bool closeCommandRun;
		internal readonly Label AccessCode;
		internal readonly Label Viewers;
		internal readonly Button StartButton;
		internal readonly Button StopButton;

		public ControlForm(VM_ControlWindow viewModel, VM_Application application) : base(viewModel, "Meeting Room - Share screen") {
			this.viewModel = viewModel;
			this.application = application;
			ClientSize = new System.Drawing.Size(300, 130);
			AccessCode = Add(new Label(), 15, 10, 270);
			Viewers = Add(new Label(), 15, 45, 270);
			StartButton = Add(CommandButton("Start", viewModel.StartCaptureCommand), 15, 85, 120);
			StopButton = Add(CommandButton("Stop", viewModel.StopCaptureCommand), 165, 85, 120);
			ShowValues();

			viewModel.SetHandle(Handle);
			viewModel.ShouldPrepCapture += delegate { OnUiThread(() => StartButton.Enabled = false); };
		}

		protected override void ShowValues() {
			AccessCode.Text = viewModel.AccessCode;
			Viewers.Text = "Viewers: " + viewModel.NumViewers;
		}

		protected override void OnFormClosing(FormClosingEventArgs e) {
			if (!CloseRequested) {
				e.Cancel = true;
				if (!closeCommandRun && application.CloseCommand.CanExecute(null)) {
					closeCommandRun = true;
					application.CloseCommand.Execute(null);
				}
			}
			base.OnFormClosing(e);
		}
	}
}

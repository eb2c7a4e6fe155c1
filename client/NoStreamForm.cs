/*
 * The idle prompt: no one is watching, and sharing stops when the countdown runs out unless the
 * user continues.
 */
using System.Windows.Forms;
using MeetingRoomClientModel.ViewModels;

namespace MeetingRoomClient {
	/// <summary>
	/// The idle prompt window; it is driven by the VM_NoStream view model through the ShouldShow,
	/// ShouldHide and PropertyChanged handlers that ViewForm attaches.
	/// </summary>
	internal class NoStreamForm : ViewForm {
		private readonly VM_NoStream viewModel;
		internal readonly Label Message;
		internal readonly Button ContinueButton;
		internal readonly Button StopButton;

		public NoStreamForm(VM_NoStream viewModel) : base(viewModel, "Meeting Room - No one is watching") {
			this.viewModel = viewModel;
			// Without a control box the title bar has no close button, so the prompt is answered
			// with Continue or Stop.
			ControlBox = false;
			ClientSize = new System.Drawing.Size(420, 110);
			Message = Add(new Label(), 15, 15, 390);
			ContinueButton = Add(CommandButton("Continue", viewModel.ContCapCommand), 15, 65, 120);
			StopButton = Add(CommandButton("Stop", viewModel.StopCapCommand), 285, 65, 120);
			ShowValues();
		}

		protected override void ShowValues() {
			// SRequired sits right after "second" and supplies the plural ending, which is why the
			// tests expect "stops in 59 seconds." but "stops in 1 second.".
			Message.Text = string.Format("No one is watching. Sharing stops in {0} second{1}.", viewModel.TimeRemaining, viewModel.SRequired);
		}
	}
}

/*
 * The splash: shows each loading step. When the version is out of date it says so, and closing
 * it then ends the program.
 */
using System.Windows.Forms;
using MeetingRoomClientModel.ViewModels;

namespace MeetingRoomClient {
	internal class SplashForm : ViewForm {
		private readonly VM_Splash viewModel;
		internal readonly Label Status;

		public SplashForm(VM_Splash viewModel) : base(viewModel, "Meeting Room") {
			this.viewModel = viewModel;
			ClientSize = new System.Drawing.Size(420, 90);
			Status = Add(new Label(), 15, 30, 390);
			ShowValues();

			viewModel.IsOutOfDate += delegate {
				OnUiThread(() => {
					Status.Text = "This version is out of date. Please install the latest version.";
					FormClosed += delegate { Application.ExitThread(); };
				});
			};
		}

		protected override void ShowValues() {
			Status.Text = viewModel.LoadStatus;
		}
	}
}

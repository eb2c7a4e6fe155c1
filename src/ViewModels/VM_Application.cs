/*
 * Exposes a close command that runs Core.StopCapture, which ends any stream and closes the
 * windows.
 */
using System.Windows.Input;

namespace MeetingRoomClientModel.ViewModels {
	public class VM_Application {
		private ICommand _CloseCommand;

		public ICommand CloseCommand {
			get { return _CloseCommand; }
		}

		public VM_Application() {
			_CloseCommand = new Commands.RelayCommand(Core.StopCapture);
		}
	}
}

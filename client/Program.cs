/*
 * Starts the client: creates the three view models and the application's, the three windows on
 * them, starts Core's background load and runs the message loop until the control window closes.
 * When loading stops at an out-of-date version, the splash ends the loop instead.
 */
using System;
using System.Windows.Forms;
using MeetingRoomClientModel;
using MeetingRoomClientModel.ViewModels;

namespace MeetingRoomClient {
	internal static class Program {
		internal static SplashForm Splash;
		internal static ControlForm ControlWindow;
		internal static NoStreamForm NoStream;

		[STAThread]
		internal static void Main(string[] args) {
			VMs.SplashVM = new VM_Splash();
			VMs.ControlWindowVM = new VM_ControlWindow();
			VMs.NoStreamVM = new VM_NoStream();
			var application = new VM_Application();

			Splash = new SplashForm(VMs.SplashVM);
			ControlWindow = new ControlForm(VMs.ControlWindowVM, application);
			NoStream = new NoStreamForm(VMs.NoStreamVM);
			ControlWindow.FormClosed += delegate { Application.ExitThread(); };

			Core.Load(args);
			Application.Run();
		}
	}
}

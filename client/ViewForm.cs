/*
 * Base of the three windows. It follows its view model's ShouldShow, ShouldHide and ShouldClose
 * requests and property changes, which come from worker and timer threads, on its own UI thread.
 * The handle is made at once, so that requests can be marshalled before the window first shows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MeetingRoomClientModel.ViewModels;

namespace MeetingRoomClient {
	internal class ViewForm : Form {
		/// <summary>
		/// True once the view model asked this window to close.
		/// </summary>
		protected bool CloseRequested { get; private set; }

		protected ViewForm(ViewModel viewModel, string title) {
			Text = title;
			Font = new Font(FontFamily.GenericSansSerif, 10);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			CreateHandle();

			viewModel.ShouldShow += delegate { OnUiThread(Show); };
			viewModel.ShouldHide += delegate { OnUiThread(Hide); };
			viewModel.ShouldClose += delegate {
				OnUiThread(() => {
					CloseRequested = true;
					Close();
				});
			};
			viewModel.PropertyChanged += delegate { OnUiThread(ShowValues); };
		}

		/// <summary>
		/// Runs the action later on this window's thread; a window already gone ignores it.
		/// </summary>
		protected void OnUiThread(Action action) {
			if (!IsDisposed) BeginInvoke(action);
		}

		/// <summary>
		/// Copies the view model's values into the controls.
		/// </summary>
		protected virtual void ShowValues() {
		}

		/// <summary>
		/// Adds a label or button at the given place in the window.
		/// </summary>
		protected T Add<T>(T control, int x, int y, int width) where T : Control {
			control.SetBounds(x, y, width, 30);
			Controls.Add(control);
			return control;
		}

		/// <summary>
		/// A button that runs the command when the command can run.
		/// </summary>
		protected Button CommandButton(string text, System.Windows.Input.ICommand command) {
			var button = new Button { Text = text };
			button.Click += delegate {
				if (command.CanExecute(null)) command.Execute(null);
			};
			return button;
		}
	}
}

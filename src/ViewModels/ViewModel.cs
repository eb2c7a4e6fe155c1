/*
 * Base class for the view models. It adds property change notification and show, hide and close
 * requests that the views subscribe to, all raised with null event arguments.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MeetingRoomClientModel.ViewModels {
	public class ViewModel : INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling property's name, so setters pass no argument.
		/// </summary>
		public void NotifyPropertyChanged([CallerMemberName] string propertyName = "") {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public event EventHandler ShouldShow;
		public void RequestShow() {
			// Copying the handler first stops a concurrent unsubscribe from nulling it between the
			// check and the call.
			var _handler = ShouldShow;
			if (_handler != null) _handler(this, null);
		}
		public event EventHandler ShouldHide;
		public void RequestHide() {
			var _handler = ShouldHide;
			if (_handler != null) _handler(this, null);
		}
		public event EventHandler ShouldClose;
		public void RequestClose() {
			var _handler = ShouldClose;
			if (_handler != null) _handler(this, null);
		}
	}
}

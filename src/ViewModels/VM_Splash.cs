/*
 * Backs the splash screen. BackgroundLoad writes each startup step into LoadStatus and raises
 * IsOutOfDate when the version check fails.
 */
using System;
using System.Windows;

namespace MeetingRoomClientModel.ViewModels {
	public class VM_Splash : ViewModel {

		private string _LoadStatus;
		public string LoadStatus {
			get { return _LoadStatus; }
			set {
				_LoadStatus = value;
				NotifyPropertyChanged();
			}
		}

		public VM_Splash() {
			LoadStatus = "Loading...";
		}

		#region Notifications

		public event EventHandler IsOutOfDate;
		public void NotifyIsOutOfDate() {
			if (IsOutOfDate != null) IsOutOfDate(this, null);
		}

		#endregion
	}
}

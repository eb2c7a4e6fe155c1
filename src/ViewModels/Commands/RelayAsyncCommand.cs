/*
 * Runs the action as a thread-pool task and is busy until that task completes, so CanExecute is
 * false meanwhile. Started fires first, and Ended fires on the captured synchronization context,
 * with the action's exception if it threw.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace MeetingRoomClientModel.ViewModels.Commands {
	public class RelayAsyncCommand : RelayCommand {
		private bool isExecuting;

		public event EventHandler Started;
		public event EventHandler Ended;

		public bool IsExecuting {
			get { return isExecuting; }
		}

		public RelayAsyncCommand(Action execute, Func<bool> canExecute) : base(execute, canExecute) { }
		public RelayAsyncCommand(Action execute) : base(execute) { }

		public override bool CanExecute(object parameter) {
			return base.CanExecute(parameter) && !isExecuting;
		}

		public override void Execute(object parameter) {
			try {
				isExecuting = true;

				if (Started != null) Started(this, EventArgs.Empty);

				// A thread with no synchronization context, such as a timer's, gets Ended on the
				// default scheduler.
				Task.Factory.StartNew(() => {
					execute();
				}).ContinueWith(
					t => OnRunWorkerCompleted(t.IsFaulted ? new RunWorkerCompletedEventArgs(null, t.Exception.InnerException, false) : EventArgs.Empty),
					SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default);
			} catch (Exception e) {
				OnRunWorkerCompleted(new RunWorkerCompletedEventArgs(null, e, true));
			}
		}

		private void OnRunWorkerCompleted(EventArgs e) {
			isExecuting = false;
			if (Ended != null) Ended(this, e);
		}
	}
}

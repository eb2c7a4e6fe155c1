/*
 * Adapts a parameterless Action, with an optional Func<bool> guard, to ICommand, and ignores the
 * command parameter.
 */
using System;
using System.Windows.Input;

namespace MeetingRoomClientModel.ViewModels.Commands {
	public class RelayCommand : ICommand {
		#region Fields

		protected readonly Func<bool> canExecute;
		protected readonly Action execute;

		#endregion

		/// <summary>
		/// Without a guard the answer never changes, so no handlers are registered. With a guard,
		/// WPF's CommandManager re-queries it on its own UI events.
		/// </summary>
		public event EventHandler CanExecuteChanged {
			add {
				if (canExecute != null)
					CommandManager.RequerySuggested += value;
			}
			remove {
				if (canExecute != null)
					CommandManager.RequerySuggested -= value;
			}
		}

		#region Constructors

		public RelayCommand(Action execute, Func<bool> canExecute) {
			if (execute == null)
				throw new ArgumentNullException("execute");

			this.execute = execute;
			this.canExecute = canExecute;
		}

		public RelayCommand(Action execute)
			: this(execute, null) {
		}

		#endregion

		#region ICommand Members

		public virtual bool CanExecute(object parameter) {
			return canExecute == null || canExecute();
		}

		public virtual void Execute(object parameter) {
			execute();
		}

		#endregion
	}
}

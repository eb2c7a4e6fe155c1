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
		/// WPF's CommandManager re-queries CanExecute on its own UI events. Handlers are registered
		/// even without a guard, because a subclass such as RelayAsyncCommand may change the answer.
		/// </summary>
		public event EventHandler CanExecuteChanged {
			add {
				CommandManager.RequerySuggested += value;
			}
			remove {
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

/*
 * ICommand that runs the action it was made with, always executable. The owner is the model that
 * holds the command. The Action<object> form is handed the command parameter.
 */
using System;
using System.Windows.Input;

namespace RennoNia
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;

        public DelegateCommand(object owner, Action execute)
            : this(owner, parameter => execute())
        {
        }

        public DelegateCommand(object owner, Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}

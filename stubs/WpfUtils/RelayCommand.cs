// Stand-in for the maker's WpfUtils library (see README.md): a command made from delegates.
using System;
using System.Windows.Input;

namespace WpfUtils.Notifiers
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> can_execute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = can_execute;
        }

        public RelayCommand(Action execute, Func<bool> can_execute = null)
            : this(x => execute(), can_execute == null ? (Func<object, bool>)null : x => can_execute())
        {
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => _execute(parameter);
    }
}

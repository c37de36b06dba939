using System;
using System.Windows.Input;

namespace HRR.ViewModel
{
    /// <summary>
    /// Command implemented from delegate
    /// </summary>
    class RelayCommand : ICommand
    {
        private readonly Action<Object> execute;

        public RelayCommand(Action<Object> execute)
        {
            // A null delegate fails here at construction instead of on first execute.
            this.execute = execute ?? throw new ArgumentNullException("execute");
        }

        // handled by CommandManager to notify when CanExecute is called
        public event EventHandler CanExecuteChanged
        {
            // Forwarding to RequerySuggested means WPF re-queries CanExecute on its own input
            // events. The subscription is weak, so holders must keep the handler alive.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Verifies if command can be executed
        /// Not implemented
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns>true</returns>
        public bool CanExecute(Object parameters)
        {
            // Always true, so bound controls are never disabled by the command itself.
            return true;
        }
        /// <summary>
        /// Executes the command with that parameter
        /// </summary>
        /// <param name="parameters"></param>
        public void Execute(Object parameters)
        {
            execute.Invoke(parameters);
        }
    }
}

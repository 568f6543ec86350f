namespace Talrotro.OfficeTools.Infrastructure.Common.Types
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Wrapper around a delegate action as an ICommand
    /// </summary>
    public class DelegateCommand : ICommand
    {
        /// <summary>
        /// Action it self
        /// </summary>
        private readonly Action<object> _execute;

        /// <summary>
        /// Function that validates the the action
        /// </summary>
        private readonly Func<object, bool> _canExecute; 

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="execute">The executor</param>
        /// <param name="canExecute">The validator</param>
        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            // Both delegates are checked here, so CanExecute and Execute can call them later
            // without null checks.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            if (canExecute == null)
            {
                throw new ArgumentNullException("canExecute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Raise a can execute changed event on this command, all observers can rebind the command
        /// </summary>
        /// <param name="args">Raise a custom event argument</param>
        public void RaiseCanExecuteChanged(EventArgs args)
        {
            // The event field is null while no handler is attached, and invoking it then would
            // throw NullReferenceException.
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, args);
            }
        }

        /// <summary>
        /// Raised when the result of CanExecute may have changed
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Indicates whether or not the execution action can be 
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            // This is evaluated again on every call, and observers call it again after
            // CanExecuteChanged is raised.
            return _canExecute(parameter);
        }


        /// <summary>
        /// Really execute the command, uses the internal custom action initialized in the constructor
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            // This runs without consulting _canExecute; command sources such as WPF controls check
            // CanExecute first.
            _execute(parameter);
        }
    }
}

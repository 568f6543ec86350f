using System;

namespace Talrotro.OfficeTools.Infrastructure.Services.Contracts
{
    /// <summary>
    /// This interface is used to register and execute commands within
    /// the context of a particular PowerTools add-in.
    /// </summary>
    public interface ICommandService
    {
        /// <summary>
        /// Registers a ICommand command with the command service.
        /// The command would be managed after this call.
        /// </summary>
        /// <param name="commandID">Identifier for the command.</param>
        /// <param name="executeHandler">Execute handler</param>
        /// <param name="canExecuteHandler">can execute handler.</param>
        void RegisterDelegateCommand(string commandID, Action<Object> executeHandler, Func<Object, bool> canExecuteHandler);

        /// <summary>
        /// Registers a command bound to an Excel/PowerPoint macro.
        /// </summary>
        /// <param name="commandID">Identifier for the command.</param>
        /// <param name="macroName">The name of the macro</param>
        void RegisterMacroCommand(string commandID, string macroName);

        /// <summary>
        /// Execute the given command
        /// </summary>
        /// <param name="commandID">Identifier for the command to execute.</param>
        /// <param name="commandParameter">Parameter for the command.</param>
        void ExecuteCommand(string commandID, Object commandParameter);
    }
}

using System;
using System.Collections.Generic;
using System.Windows.Input;

using Contracts = Talrotro.OfficeTools.Infrastructure.Services.Contracts;
using Extensions = Talrotro.OfficeTools.Infrastructure.Common.Extensions.Extensions;

namespace Talrotro.OfficeTools.Infrastructure.Services.Types
{
  /// <summary>
  /// Command service implementation.
  /// </summary>
  public class CommandService : Contracts.ICommandService
  {
    public readonly Common.Contracts.IContainer Container;

    /// <summary>
    /// Initializes a new instance of the <see cref="CommandService"/> class.
    /// </summary>
    /// <param name="container">The container for the command service.</param>
    public CommandService(Common.Contracts.IContainer container)
    {
      Container = container;
    }

    /// <summary>
    /// Executes the command.
    /// </summary>
    /// <param name="commandID">The command ID.</param>
    /// <param name="commandParameter">The command parameter.</param>
    public void ExecuteCommand(string commandID, object commandParameter)
    {
      ICommand command;
      // An unregistered ID is ignored silently, so a typo in a command ID fails without any error.
      if (!Container.TryResolve<ICommand>(commandID, out command))
      {
        return;
      }

      // CanExecute is checked first, so a command that refuses the parameter is skipped rather
      // than run.
      if (!command.CanExecute(commandParameter))
      {
        return;
      }

      command.Execute(commandParameter);
    }

    /// <summary>
    /// Registers the delegate command.
    /// </summary>
    /// <param name="commandID">The command ID.</param>
    /// <param name="executeHandler">The delegate for the execute handler.</param>
    /// <param name="canExecuteHandler">The delegate for the CanExecute handling.</param>
    public void RegisterDelegateCommand(string commandID, Action<object> executeHandler, Func<object, bool> canExecuteHandler)
    {
      // The handlers are wrapped in closures, so a null handler only fails when the command is
      // executed or queried.
      var command = new Common.Types.DelegateCommand(
        commandParameter =>
        {
          executeHandler(commandParameter);
        },
        commandParameter =>
        {
          return canExecuteHandler(commandParameter);
        });

      // The command is stored under its ID in the container, which later ExecuteCommand calls
      // resolve by the same ID.
      Container.RegisterInstance<ICommand>(commandID, command);
    }

    /// <summary>
    /// Registers the macro command to call the specified macro.
    /// </summary>
    /// <param name="commandID">The command ID.</param>
    /// <param name="macroName">The name of the macro to call.</param>
    public void RegisterMacroCommand(string commandID, string macroName)
    {
      // The Office component is resolved once, when the command is registered, not each time it
      // runs, so it must already be registered.
      var officeComponent = this.Container.Resolve<Office.Contracts.IOfficeComponent>();
      var command = new Common.Types.DelegateCommand(
        parameter =>
        {
          // The parameter is cast to IEnumerable, so a non-enumerable parameter throws at
          // execution; its items become the macro arguments.
          officeComponent.RunMacro(macroName, Extensions.ToArray<object>((System.Collections.IEnumerable)parameter));
        },
        parameter =>
        {
          // Macro commands can always execute; any check is left to the macro itself.
          return true;
        });

      this.Container.RegisterInstance<ICommand>(commandID, command);
    }
  }
}

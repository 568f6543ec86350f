using System;

namespace Talrotro.OfficeTools.Infrastructure.Office.Contracts
{
    /// <summary>
    /// Interface that allows a subclass to retrieve the office application instance.
    /// </summary>
    public interface IOfficeComponent : IDisposable
    {
        /// <summary>
        /// Executes a macro
        /// </summary>
        object RunMacro(string macroName, params object[] parameters);

        /// <summary>
        /// Gets the version of the Office application component.
        /// </summary>
        double OfficeVersion { get; }

        /// <summary>
        /// Gets the window handle of the office application.
        /// </summary>
        IntPtr OfficeHandle { get; }

        /// <summary>
        /// Gets the path of the assembly folder.
        /// </summary>
        string OfficeToolsAssemblyPath { get; }

      
        /// <summary>
        /// Runs the action with the host application typed as OfficeApp_T, which must match the
        /// running host program.
        /// </summary>
        void RentOfficeApplicationInstance<OfficeApp_T>(Action<OfficeApp_T> action);

    }
}

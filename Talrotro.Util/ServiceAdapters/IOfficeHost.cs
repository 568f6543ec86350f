using System;

namespace Talrotro.Util.ServiceAdapters
{
    /// <summary>
    /// The smart-client host that runs inside an Office application; the host hands an
    /// implementation in.
    /// </summary>
    public interface IOfficeHost
    {
        object RunMacro(string macroName, params object[] parameters);

        double OfficeApplicationVersionNum { get; }

        string OfficeToolsPlatformSpecificAssemblyPath { get; }

        /// <summary>The interop Application type of the host (Excel, Word or PowerPoint).</summary>
        Type OfficeInteropType { get; }

        /// <summary>Calls the action with the host's live Application, on the host's thread.</summary>
        void RentOfficeApplicationInstance<T>(Action<T> action);
    }
}

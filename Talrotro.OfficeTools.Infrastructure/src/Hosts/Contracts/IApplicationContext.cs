using System;
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;

namespace Talrotro.OfficeTools.Infrastructure.Hosts.Contracts
{
    /// <summary>
    /// Custom interface to encapsulate the ability to acquire access rights to the
    /// applications container and dispose of its resources when done
    /// </summary>
    public interface IApplicationContext : IDisposable
    {
        /// <summary>
        /// What is the container of this context?
        /// </summary>
        IContainer Container { get; }

        /// <summary>
        /// True when the Office host runs in this same process; otherwise its COM objects are
        /// remote.
        /// </summary>
        bool IsInProcess { get; }
        uint ContextProcessID { get; }
        string DirectoryPath { get; }
        /// <summary>
        /// Raised on dispose; the bootstrapper uses it to drop the cached context.
        /// </summary>
        event EventHandler Disposed;

        /// <summary>
        /// Determines if the context has been disposed
        /// </summary>
        bool IsDisposed { get; }
    }
}

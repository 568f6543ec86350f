/*
 * Holds per-application host state (container, process id, directory and in-process flag) whose
 * setters are internal to this assembly, and owns the container's lifetime.
 */
using System;
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
using Talrotro.OfficeTools.Infrastructure.Hosts.Contracts;

namespace Talrotro.OfficeTools.Infrastructure.Hosts.Types
{
    public class ApplicationContext : IApplicationContext
    {
        public bool IsInProcess { get; internal set; }

        public IContainer Container { get; internal set; }

        public uint ContextProcessID { get; internal set; }

        public string DirectoryPath { get; internal set; }

        public event EventHandler Disposed;

        #region IDisposable Members

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        public void Dispose()
        {
            // Runs once: the flag is set before the container is disposed, so a repeated or
            // re-entrant call returns early, and Disposed fires only after the container has been
            // disposed.
            if (IsDisposed)
                return;

            IsDisposed = true;
            Container.Dispose();

            if (Disposed != null)
                Disposed(this, EventArgs.Empty);
        }

        #endregion
    }
}

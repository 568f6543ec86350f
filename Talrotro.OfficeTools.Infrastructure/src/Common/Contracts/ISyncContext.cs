/*
 * Contract over a SynchronizationContext. Run starts it, optionally with a message loop, Shutdown
 * stops it, and Post and Send dispatch callbacks through it.
 */
using System;
using System.Threading;

namespace Talrotro.OfficeTools.Infrastructure.Common.Contracts
{
    public interface ISyncContext
    {
        void Run(bool startMessageLoop);
        void Shutdown();

        bool IsSyncRequired { get; }

        void Post(
            SendOrPostCallback d, 
            Object state);

        void Send(
            SendOrPostCallback d, 
            Object state);

        SynchronizationContext Context { get; }
    }
}

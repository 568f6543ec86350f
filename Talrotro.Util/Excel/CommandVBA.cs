using System;
using System.Runtime.InteropServices;
using Talrotro.Util.Threading;

namespace Talrotro.Util.Excel
{
    /// <summary>
    /// A call into Excel that is tried again while Excel is busy and rejects it.
    /// </summary>
    public class CommandVBA
    {
        private const int RPC_E_CALL_REJECTED = unchecked((int)0x80010001);
        private const int RPC_E_SERVERCALL_RETRYLATER = unchecked((int)0x8001010A);
        private const int VBA_E_IGNORE = unchecked((int)0x800AC472);

        private readonly Action _command;

        public CommandVBA(Action command)
        {
            _command = command;
        }

        /// <summary>
        /// Runs the command, retrying while Excel is busy; the last failure is thrown.
        /// </summary>
        public void ExecuteCommandRepeat(int retryCount, int retryIntervalMs)
        {
            new CommandRepeat(this, retryCount, RetryAfterException, retryIntervalMs).Execute(() => { _command(); return true; });
        }

        /// <summary>
        /// True for the errors of an Excel that is busy: the call was rejected or is to be retried later.
        /// </summary>
        public static bool RetryAfterException(Exception exception)
        {
            var hresult = (exception as COMException)?.ErrorCode;
            return hresult == RPC_E_CALL_REJECTED || hresult == RPC_E_SERVERCALL_RETRYLATER || hresult == VBA_E_IGNORE;
        }
    }
}

/*
 * Retries a call that throws. Each Execute overload leads into a loop that counts tries from 1 and
 * hands every exception to RetryAfter. RetryAfter either sleeps and lets the loop call again, or
 * makes the loop rethrow the exception with its original stack. When a handler is set, it chooses
 * which exceptions earn another try. The limit counts retries, so the call runs at most retryLimit
 * + 1 times.
 */
using System;
using System.Threading;

namespace Talrotro.Util.Threading
{
    public delegate TR FuncRef<T1, T2, T3, TRef, TR>(T1 arg1, T2 arg2, T3 arg3, ref TRef argRef);

    public delegate TR FuncRef<T1, T2, T3, T4, TRef, TR>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, ref TRef argRef);

    /// <summary>
    /// Runs a call again after it fails, up to a number of retries with a pause between tries. The
    /// exception handler decides which failures are worth another try; without one, every failure is.
    /// The last failure is thrown to the caller.
    /// </summary>
    public class CommandRepeat
    {
        /// <summary>
        /// True when the call should be tried again after this exception.
        /// </summary>
        public delegate bool ExceptionHandler(Exception exception);

        private readonly object _owner;
        private readonly int _retryLimit;
        private readonly ExceptionHandler _exceptionHandler;
        private readonly int _retryInterval;

        public CommandRepeat(object owner, int retryLimit, int retryInterval)
            : this(owner, retryLimit, null, retryInterval)
        {
        }

        public CommandRepeat(object owner, int retryLimit, ExceptionHandler exceptionHandler, int retryInterval)
        {
            _owner = owner;
            _retryLimit = retryLimit;
            _exceptionHandler = exceptionHandler;
            _retryInterval = retryInterval;
        }

        public void Execute<T1>(Action<T1> action, T1 arg1)
        {
            // Wrapping the action as a Func lets the shared loop handle it; the true result is
            // discarded.
            Execute(() => { action(arg1); return true; });
        }

        public TR Execute<TR>(Func<TR> func)
        {
            for (int tries = 1; ; tries++)
            {
                try { return func(); }
                catch (Exception ex) { if (!RetryAfter(ex, tries)) throw; }
            }
        }

        public TR Execute<T1, TR>(Func<T1, TR> func, T1 arg1)
        {
            return Execute(() => func(arg1));
        }

        public TR Execute<T1, T2, TR>(Func<T1, T2, TR> func, T1 arg1, T2 arg2)
        {
            return Execute(() => func(arg1, arg2));
        }

        public TR Execute<T1, T2, T3, TR>(Func<T1, T2, T3, TR> func, T1 arg1, T2 arg2, T3 arg3)
        {
            return Execute(() => func(arg1, arg2, arg3));
        }

        /// <summary>
        /// A ref parameter cannot be captured by a lambda, so the FuncRef overloads repeat the
        /// retry loop instead of delegating to Execute(Func).
        /// </summary>
        public TR Execute<T1, T2, T3, TRef, TR>(FuncRef<T1, T2, T3, TRef, TR> func, T1 arg1, T2 arg2, T3 arg3, ref TRef argRef)
        {
            for (int tries = 1; ; tries++)
            {
                try { return func(arg1, arg2, arg3, ref argRef); }
                catch (Exception ex) { if (!RetryAfter(ex, tries)) throw; }
            }
        }

        public TR Execute<T1, T2, T3, T4, TRef, TR>(FuncRef<T1, T2, T3, T4, TRef, TR> func, T1 arg1, T2 arg2, T3 arg3, T4 arg4, ref TRef argRef)
        {
            for (int tries = 1; ; tries++)
            {
                try { return func(arg1, arg2, arg3, arg4, ref argRef); }
                catch (Exception ex) { if (!RetryAfter(ex, tries)) throw; }
            }
        }

        private bool RetryAfter(Exception ex, int tries)
        {
            // With retryLimit 2, tries 1 and 2 fail and are retried, then try 3 fails and 3 > 2
            // ends it: three calls and two pauses. A limit of 0 or below gives a single call, and
            // the handler is asked only while the limit still allows a retry.
            if (tries > _retryLimit || (_exceptionHandler != null && !_exceptionHandler(ex)))
                return false;
            // Blocks the calling thread for _retryInterval milliseconds before the next try.
            Thread.Sleep(_retryInterval);
            return true;
        }
    }
}

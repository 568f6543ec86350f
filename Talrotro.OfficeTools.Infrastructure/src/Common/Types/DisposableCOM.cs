/*
 * Holds one reference of class type T and calls Release on it when disposed, whether by an
 * explicit Dispose call or by the finalizer. Handlers can run against the reference once through
 * Execute, or through ExecuteRepeat, which hands them to a new CommandRepeat built from a retry
 * limit, an interval and an optional exception handler. The disposed flag, the release switch and
 * the reference are shared by Dispose, IsDisposed, Ref and every Execute overload.
 */
namespace Talrotro.OfficeTools.Infrastructure.Common.Types
{
    using Talrotro.OfficeTools.Infrastructure.Common.Extensions;
    using System;
    using Talrotro.Util.Excel;
    using Talrotro.Util.Threading;

    public sealed class DisposableCOM<T>: IDisposable where T : class
    {
        /// <summary>
        /// Dispose goes past its first check only when Set() returns false. IsDisposed reads the
        /// same flag, so the finalizer and explicit calls all go through this one guard.
        /// </summary>
        private BinaryAtomicVariable _disposedFlag = new BinaryAtomicVariable(0);

        public const int RETRY_LIMIT = 50;

        public const int RETRY_INTERVAL = 100;

        /// <summary>
        /// When false, Dispose neither calls Release nor clears _value, so Ref still returns the
        /// reference afterwards.
        /// </summary>
        private bool ReleaseOnDispose = true;

        /// <summary>
        /// The Reference.
        /// </summary>
        private T _value;

         /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value"></param>
        public DisposableCOM(T value): this(value, true)
        {
        }
  
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value"></param>
        /// <param name="release"></param>
        public DisposableCOM(T value, bool release)
        {
            _value = value;
            ReleaseOnDispose = release;
        }

        /// <summary>
        /// Covers instances that are never disposed explicitly. A completed Dispose suppresses this
        /// finalizer.
        /// </summary>
        ~DisposableCOM()
        {
            Dispose();
        }
   
        public void Dispose()
        {
            if (_disposedFlag.Set())
            {
                return;
            }
            if (ReleaseOnDispose)
            {
               // Release is called before the field is cleared. After this, Ref returns null and
               // Execute handlers receive null.
               _value.Release();
               _value = null;
            }
            // Reached whether or not ReleaseOnDispose is set, so the finalizer is skipped once
            // Dispose has passed the flag check.
            GC.SuppressFinalize(this);            
        }
         
        public bool IsDisposed()
        {
            return _disposedFlag.IsSet();
        }

        /// <summary>
        /// Calls the handler once, directly, with the current reference. There is no retry and no
        /// disposed check, and any exception goes straight to the caller.
        /// </summary>
        public void Execute(Action<T> executeHandler)
        {
            executeHandler(_value);
        }

        public TResult Execute<TResult>(Func<T, TResult> executeHandler)
        {
            // The closure writes the handler's result into ret. If the handler throws, the
            // exception propagates and this default is never returned.
            TResult ret = default(TResult);
            Execute((value) =>
                {
                    ret = executeHandler(value);
                });
            return ret;
        }

        /// <summary>
        /// Every ExecuteRepeat overload builds a fresh CommandRepeat per call. With an exception
        /// handler, that handler is the third constructor argument and the interval moves to the
        /// fourth. Defaults pass RETRY_LIMIT (50) and RETRY_INTERVAL (100).
        /// </summary>
        public void ExecuteRepeat(
         Action<T> executeHandler,
         int retryLimit = RETRY_LIMIT,
         int retryInterval = RETRY_INTERVAL,
         CommandRepeat.ExceptionHandler exceptionHandler = null
    )
        {
            (exceptionHandler == null
                ? new CommandRepeat(null, retryLimit, retryInterval)
                : new CommandRepeat(null, retryLimit, exceptionHandler, retryInterval)
            ).Execute(executeHandler, _value);
        }

      
        /// <summary>
        /// Unlike the other overloads, this one never passes the wrapped reference. The handler
        /// must reach anything it needs through its own closure.
        /// </summary>
        public TResult ExecuteRepeat<TResult>(
          Func<TResult> executeHandler,
          int retryLimit = RETRY_LIMIT,
          int retryInterval = RETRY_INTERVAL,
          CommandRepeat.ExceptionHandler exceptionHandler = null
    )
        {
            return (exceptionHandler == null
                ? new CommandRepeat(null, retryLimit, retryInterval)
                : new CommandRepeat(null, retryLimit, exceptionHandler, retryInterval)
            ).Execute(executeHandler);
        }


        public TResult ExecuteRepeat<TResult>(
            Func<T, TResult> executeHandler, 
            int retryLimit = RETRY_LIMIT, 
            int retryInterval = RETRY_INTERVAL, 
            CommandRepeat.ExceptionHandler exceptionHandler = null
        )
        {
            return (exceptionHandler == null 
                ? new CommandRepeat(null, retryLimit, retryInterval) 
                : new CommandRepeat(null, retryLimit, exceptionHandler, retryInterval)
            ).Execute(executeHandler, _value);
        }

        public TResult ExecuteRepeat<T2, TResult>(
            Func<T, T2, TResult> executeHandler, 
            T2 arg2, 
            int retryLimit = RETRY_LIMIT, 
            int retryInterval = RETRY_INTERVAL, 
            CommandRepeat.ExceptionHandler exceptionHandler = null
        )
        {
            return (exceptionHandler == null 
                ? new CommandRepeat(null, retryLimit, retryInterval) 
                : new CommandRepeat(null, retryLimit, exceptionHandler, retryInterval)
            ).Execute(executeHandler, _value, arg2);
        }

     
        public TResult ExecuteRepeat<T2, T3, TResult>(
            Func<T, T2, T3, TResult> executeHandler,
            T2 arg2,
            T3 arg3,
            int retryLimit = RETRY_LIMIT,
            int retryInterval = RETRY_INTERVAL,
            CommandRepeat.ExceptionHandler exceptionHandler = null
        )
        {
            return (exceptionHandler == null
                ? new CommandRepeat(null, retryLimit, retryInterval)
                : new CommandRepeat(null, retryLimit, exceptionHandler, retryInterval)
            ).Execute(executeHandler, _value, arg2, arg3);
        }

        /// <summary>
        /// argRef travels by ref through CommandRepeat.Execute, so any value written to it during
        /// the attempts is visible to the caller after the call returns.
        /// </summary>
        public TResult ExecuteRepeat<T2, T3, TRef, TResult>(
            FuncRef<T, T2, T3, TRef, TResult> executeHandler,
            T2 arg2,
            T3 arg3,
            ref TRef argRef,
            int retryLimit = RETRY_LIMIT,
            int retryInterval = RETRY_INTERVAL,
            CommandRepeat.ExceptionHandler exceptionHandler = null
        )
        {
            return (exceptionHandler == null
               ? new CommandRepeat(null, retryLimit, retryInterval)
               : new CommandRepeat(null, retryLimit, exceptionHandler, retryInterval)
            ).Execute(executeHandler, _value, arg2, arg3, ref argRef);

        }

        public TResult ExecuteRepeat<T2, T3, T4, TRef, TResult>(
            FuncRef<T, T2, T3, T4, TRef, TResult> executeHandler,
            T2 arg2,
            T3 arg3,
            T4 arg4,
            ref TRef argRef,
            int retryLimit = RETRY_LIMIT,
            int retryInterval = RETRY_INTERVAL,
            CommandRepeat.ExceptionHandler exceptionHandler = null
        )
            {
            return (exceptionHandler == null
               ? new CommandRepeat(null, retryLimit, retryInterval)
               : new CommandRepeat(null, retryLimit, exceptionHandler, retryInterval)
            ).Execute(executeHandler, _value, arg2, arg3, arg4, ref argRef);
        }

      

        /// <summary>
        /// Returns the raw reference with no disposed check. After a releasing Dispose it returns
        /// null.
        /// </summary>
        public T Ref
        {
            get
            {
                return _value;
            }
        }   
    }
}

using System;
using System.Threading;

namespace Talrotro.OfficeTools.Infrastructure.Common.Types
{
    /// <summary>
    /// SynchronizedObjectBase
    /// </summary>
    [Serializable]
    public abstract class SynchronizedObjectBase
    {
        #region Initialization

        /// <summary>
        /// SynchedObjectBase
        /// </summary>
        /// <remarks>
        /// the SynchronizationContext to current is used for synchronization
        /// </remarks>
        protected SynchronizedObjectBase()
        {
            // Captures the creating thread's context, which is null off a UI thread; Post and Send
            // would then throw NullReferenceException.
            _synchronizationContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// SynchedObjectBase
        /// </summary>
        protected SynchronizedObjectBase(SynchronizationContext synchronizationContext)
        {
            if (synchronizationContext == null)
            {
                // An explicit context is required, so an object built this way always has a
                // context to marshal through.
                throw new ArgumentNullException("synchronizationContext");
            }

            _synchronizationContext = synchronizationContext;
        }
        #endregion

        /// <summary>
        /// Method called by synchronization context to perform the action.
        /// </summary>
        static void SendOrPostCallBack(Object state)
        {
            ((Action)state)();
        }

        /// <summary>
        /// SynchronizationContext
        /// </summary>
        public SynchronizationContext SynchronizationContext => _synchronizationContext;

        /// <summary>
        /// Used to post an action into the synchronization context for 
        /// this object instance.
        /// </summary>
        public virtual void Post(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // Queues the action asynchronously on the captured context and returns at once.
            this._synchronizationContext.Post(SendOrPostCallBack, action);
        }

        /// <summary>
        /// Used to send an action into the synchronization context for 
        /// this object instance.
        /// </summary>
        public virtual void Send(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // Blocks until the action has run on the captured context; calling it from a thread
            // that context is waiting on can deadlock.
            this._synchronizationContext.Send(SendOrPostCallBack, action);
        }

        #region Private Members

        /// <summary>
        /// used to marshal the events back to a particular thread -> usually the GUI thread
        /// </summary>
        [NonSerialized]
        readonly SynchronizationContext _synchronizationContext;

        #endregion
    }
}

namespace Talrotro.OfficeTools.Infrastructure.Common.Types
{
    using System.Windows.Forms;
    using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
    using System.Threading;
    using Talrotro.Util.Excel;
    using System;
    using Talrotro.Util.Threading;

    /// <summary>
    /// Implementation of a synchronized context running in its own thread, to be used on threads room synchronization
    /// </summary>
    public class SyncContext : ISyncContext
    {
        /// <summary>
        /// The synchronized form
        /// </summary>
        private Form _syncForm;

        /// <summary>
        /// Flag indicatin whether or not the context is running
        /// </summary>
        private volatile bool _isRunning;

        /// <summary>
        /// The thread on which the context was created
        /// </summary>
        private Thread _thisThread = Thread.CurrentThread;

        /// <summary>
        /// My synchronized context form
        /// </summary>
        private SynchronizationContext _syncContext;
        private BinaryAtomicVariable _disposedFlag = new BinaryAtomicVariable(0);


        /// <summary>
        /// Constructor
        /// </summary>
        public SyncContext()
        {
            _syncForm = new SyncContextBgroundForm();
            _syncForm.Hide();
            _syncContext = SynchronizationContext.Current;
       }

        /// <summary>
        /// The context used
        /// </summary>
        public SynchronizationContext Context
        {
            get
            {
                return _syncContext;
            }
        }


        public void Dispose()
        {
            if (_disposedFlag.Set())
            {
                return;
            }

           Shutdown();
           GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Start running the context, it this is not done on the main thread, you must flush the message queue.
        /// </summary>
        /// <param name="startMessageLoop">Whether to run a message loop on the synchronized form</param>
        public void Run(bool startMessageLoop)
        {
            if (_isRunning)
            {
                return;
            }
            _isRunning = true;
            if (startMessageLoop)
            {
                _syncContext.Post(o => _syncForm.Hide(), null);
                Application.Run(_syncForm);
            }
        }

        /// <summary>
        /// Shut down the sync context.        
        /// </summary>
        public void Shutdown()
        {
            _syncForm.Close();
            _isRunning = false;
        }

        /// <summary>
        /// Using sync context?
        /// </summary>
        public bool IsSyncRequired
        {
            get
            {
                return _thisThread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// Post a callback to the running form
        /// </summary>
        /// <param name="d">The callback handler</param>
        /// <param name="state">Parameter to handler</param>
        public void Post(SendOrPostCallback d, object state)
        {
            if (!_isRunning)
            {
                return;
            }

            if (IsSyncRequired)
            {
                _syncContext.Post(d, state);
            }
            else
            {
                d(state);
            }
        }    
        
        /// <summary>
        /// Sent a callback to the running form
        /// </summary>
        /// <param name="d">The callback handler</param>
        /// <param name="state">Parameter to handler</param>
        public void Send(SendOrPostCallback d, object state)
        {
            if (!_isRunning)
            {
                return;
            }

            if (IsSyncRequired)
            {
                _syncContext.Send(d, state);
            }
            else
            {
                d(state);
            }
        }
    }
}

using System;
using System.Windows.Forms;
using Talrotro.OfficeTools.CLRHost;
using Talrotro.Util;

namespace Talrotro.OfficeTools.CLRHost
{
    /// <summary>The native add-in that loads .NET tools into Office, as a tool sees it.</summary>
    public interface IClient
    {
    }

    /// <summary>Where a tool hands the result of an asynchronous call back to the host.</summary>
    public interface IAsyncInvokeReturn
    {
    }

    /// <summary>What the host calls on a tool it has loaded.</summary>
    public interface ICLRTool
    {
        void ActivateAction(string[] parameters);
        void AsyncInvokeAction(IAsyncInvokeReturn callback, string[] parameters);
    }
}

namespace Talrotro.OfficeTools.Tool
{
    /// <summary>
    /// A tool window that the host creates over an Office window (its owner) and activates.
    /// </summary>
    public class ToolBase : Form, ICLRTool
    {
        protected IClient _client;
        protected IntPtr _hwndOwner;
        protected string _toolID;

        public ToolBase()
        {
        }

        public ToolBase(IClient client, IntPtr owner, string toolID)
        {
            _client = client;
            _hwndOwner = owner;
            _toolID = toolID;
        }

        /// <summary>Shows the tool over its owner window, then activates it.</summary>
        public virtual void ActivateAction(string[] parameters)
        {
            if (!Visible)
            {
                if (_hwndOwner != IntPtr.Zero)
                    Show(new WindowHandleAdapter(_hwndOwner));
                else
                    Show();
            }
            Activate();
        }

        public virtual void AsyncInvokeAction(IAsyncInvokeReturn callback, string[] parameters)
        {
        }
    }
}

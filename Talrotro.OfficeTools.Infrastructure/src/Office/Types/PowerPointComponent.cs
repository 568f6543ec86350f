/*
 * Wraps a PowerPoint Application resolved from the container and exposes its window handle, parsed
 * version, macro execution and typed access to the instance. The constructor reads HWND and
 * Version once, wraps the application in a DisposableCOM, and subscribes Dispose to the
 * application's "Closed" event. Later Dispose calls, whether from that event, a caller or the
 * finalizer, return early.
 */
using System;
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
using Microsoft.Office.Interop.PowerPoint;
using Talrotro.OfficeTools.Infrastructure.Office.Contracts;
using Talrotro.OfficeTools.Infrastructure.Common.Types;
using Talrotro.OfficeTools.Infrastructure.Common.Extensions;
using System.Reflection;
using Talrotro.Util;
using Talrotro.OfficeTools.Infrastructure.Services.Contracts;
using System.Globalization;

namespace Talrotro.OfficeTools.Infrastructure.Office.Types
{
    public sealed class PowerPointComponent : IPowerPointComponent
    {
        private static readonly object Missing = System.Reflection.Missing.Value;
        private readonly Application _ppt;
        private readonly DisposableCOM<Application> _pptObj;
        private bool _isDisposed;

        public PowerPointComponent(IContainer container)
        {
            _ppt = container.Resolve<Application>();

            this.OfficeHandle = new IntPtr(_ppt.HWND);

            // InvariantCulture makes a version string such as "16.0" parse as 16.0 whatever the
            // machine's decimal separator is.
            this.OfficeVersion = double.Parse(_ppt.Version,
                                                CultureInfo.InvariantCulture);

            _pptObj = new DisposableCOM<Application>(_ppt, false);

            container.Resolve<IEventService>().Subscribe(
                "Closed", "Application", delegate { Dispose(); }
                );
        }

        public object RunMacro(string macroName, params object[] parameters)
        {
            try
            {
                // Run takes the array by ref, so the arguments are copied into a fresh array; a
                // null parameters array becomes an empty one.
                object[] tempParams = new object[parameters != null ? parameters.Length : 0];

                for (int i = 0; i < tempParams.Length; ++i) { tempParams[i] = parameters[i]; }

                return _ppt.Run(macroName, ref tempParams);
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into a null result.
                ex.Log(MethodBase.GetCurrentMethod());
                return null;
            }
        }

        public double OfficeVersion { get; private set; }

        public IntPtr OfficeHandle { get; private set; }

        public string OfficeToolsAssemblyPath
        {
            get
            {
                return RegistrySettings.CurrentPathName.Value;
            }
        }

        public void RentOfficeApplicationInstance<OfficeApp_T>(Action<OfficeApp_T> action)
        {
            if (_ppt == null) { throw new ArgumentNullException("_ppt"); }

            // Only exactly Application is accepted as the type argument, so the double cast below
            // cannot fail.
            if (typeof(OfficeApp_T) != typeof(Application)) { throw new InvalidOperationException(); }

            action((OfficeApp_T)(object)_ppt);
        }

        ~PowerPointComponent()
        {
            Dispose();
        }

        public void Dispose()
        {
            // This guard turns repeated calls into no-ops.
            if (_isDisposed) { return; }

            if (_pptObj != null) { _pptObj.Dispose(); }

            _isDisposed = true;
        }
    }
}

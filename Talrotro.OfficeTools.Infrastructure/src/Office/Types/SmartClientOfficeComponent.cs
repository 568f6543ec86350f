/*
 * An Office component that forwards macros, version and assembly path to an IOfficeHost.
 * RentOfficeApplicationInstance lends the host's own application when the requested type matches
 * the host's interop type. Otherwise it lends a lazily created PowerPoint, Word or Excel
 * application that this object owns and Dispose releases.
 */
using System;
using Talrotro.OfficeTools.Infrastructure.Office.Contracts;
using Talrotro.Util;
using Talrotro.Util.ServiceAdapters;

namespace Talrotro.OfficeTools.Infrastructure.Office.Types
{
    public class SmartClientOfficeComponent : IOfficeComponent, IDisposable
    {
        #region Properties

        protected readonly IOfficeHost _officeHost;
        #endregion

        #region Constructors
        public SmartClientOfficeComponent(IOfficeHost officeHost)
        {
            _officeHost = officeHost;
        }

        #endregion

        #region IOfficeComponent Members
        public object RunMacro(string macroName, params object[] parameters)
        {
            // Empty names, and the name InvokeOutOfProc in any letter case, return false without
            // reaching the host.
            if (string.IsNullOrEmpty(macroName)) return false;

            if (string.Compare("InvokeOutOfProc", macroName, true) == 0)
            {
                return false;
            }

            return _officeHost.RunMacro(macroName, parameters);
        }

        public double OfficeVersion
        {
            get
            {
                return _officeHost.OfficeApplicationVersionNum;
            }
        }

        public IntPtr OfficeHandle
        {
            get
            {
                // No window handle is available from this component; every read throws.
                throw new NotSupportedException();
            }
        }

        public string OfficeToolsAssemblyPath
        {
            get
            {
                return _officeHost.OfficeToolsPlatformSpecificAssemblyPath;
            }
        }



        public void RentOfficeApplicationInstance<OfficeApp_T>(Action<OfficeApp_T> action)
        {
            Type type = typeof(OfficeApp_T);
            Type interopType = _officeHost.OfficeInteropType;

            // The two-way assignability test passes only for a type equal to the host's interop
            // type. For example, if that type is PowerPoint's Application, a request for Word's
            // Application falls through to a separate instance.
            if(interopType.IsAssignableFrom(type) && type.IsAssignableFrom(interopType))
                _officeHost.RentOfficeApplicationInstance<OfficeApp_T>(action);
            else
                action(GetNonRunningOfficeApplicationInstance<OfficeApp_T>());
        }

        Microsoft.Office.Interop.PowerPoint.Application _pptApp;
        Microsoft.Office.Interop.Word.Application _wordApp;
        Microsoft.Office.Interop.Excel.Application _excelApp;

        /// <summary>
        /// Creates at most one instance per application type and reuses it on later calls. Any type
        /// other than the three interop Application types yields default, so the rented action
        /// receives null.
        /// </summary>
        OfficeApp_T GetNonRunningOfficeApplicationInstance<OfficeApp_T>()
        {
            if(typeof(OfficeApp_T) == typeof(Microsoft.Office.Interop.PowerPoint.Application))
            {
                if (_pptApp == null) _pptApp = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
                return (OfficeApp_T)(object)_pptApp;
            }

            if (typeof(OfficeApp_T) == typeof(Microsoft.Office.Interop.Word.Application))
            {
                if (_wordApp == null) _wordApp = new Microsoft.Office.Interop.Word.ApplicationClass();
                return (OfficeApp_T)(object)_wordApp;
            }

            if (typeof(OfficeApp_T) == typeof(Microsoft.Office.Interop.Excel.Application))
            {
                if (_excelApp == null) _excelApp = new Microsoft.Office.Interop.Excel.ApplicationClass();
                return (OfficeApp_T)(object)_excelApp;
            }

            return default(OfficeApp_T);
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Releases only the instances created here; the host's own application is not touched.
        /// </summary>
        public void Dispose()
        {
            if (_pptApp != null) COMMarshaller.ReleaseObject(_pptApp);
            if (_wordApp != null) COMMarshaller.ReleaseObject(_wordApp);
            if (_excelApp != null) COMMarshaller.ReleaseObject(_excelApp);
        }
        #endregion
    }
}

/*
 * Wraps a running Word application as an IWordComponent that runs Word macros, reports the version
 * and window handle, and lends Word or a separately created PowerPoint instance. Each constructor
 * subscribes to the Application Closed event so that the wrapper disposes itself when Word closes.
 * Dispose disposes the DisposableCOM holding Word and passes any PowerPoint instance it created to
 * COMMarshaller.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
using Talrotro.OfficeTools.Infrastructure.Common.Extensions;
using Talrotro.OfficeTools.Infrastructure.Common.Types;
using Talrotro.OfficeTools.Infrastructure.Office.Contracts;
using Talrotro.OfficeTools.Infrastructure.Services.Contracts;
using Talrotro.Util;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace Talrotro.OfficeTools.Infrastructure.Office.Types
{
    public sealed class WordComponent : IWordComponent
    {
        #region Constants

        /// <summary>
        /// Window class name passed to FindWindow to locate Word's main window.
        /// </summary>
        private const string _wordClassName = "OpusApp";

        #endregion

        #region Fields

        private readonly Word.Application _word;
        private readonly DisposableCOM<Word.Application> _wordObj;


        private Microsoft.Office.Interop.PowerPoint.Application _pptApp;
        private IEventService _eventService;
        /// <summary>
        /// Passed for unused macro arguments so that Word treats them as omitted.
        /// </summary>
        private static readonly object Missing = Type.Missing;

        #endregion

        #region Imports

        [DllImport("user32", CharSet = CharSet.Auto)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        #endregion

        #region Constructors
        /// <summary>
        /// Obtains Word through RunningTableUtil.GetObject(rotID); if the result is not a Word
        /// Application, _word is null. This constructor sets neither OfficeVersion nor
        /// OfficeHandle.
        /// </summary>
        public WordComponent(IEventService eventService, string rotID)
        {
            _eventService = eventService;
            _word = RunningTableUtil.GetObject(rotID) as Microsoft.Office.Interop.Word.Application;
            _wordObj = new DisposableCOM<Word.Application>(_word);
            eventService.Subscribe("Closed", "Application",
                (obj) =>
                {
                    Dispose();
                });
        }

        /// <summary>
        /// Resolves Word from the container and parses its version with the invariant culture, so a
        /// dotted number parses under any locale. It then finds the window whose class and caption
        /// match Word's.
        /// </summary>
        public WordComponent(IContainer container)
        {
            _word = container.Resolve<Word.Application>();
              OfficeVersion = double.Parse(_word.Version, CultureInfo.InvariantCulture);
              OfficeHandle = FindWindow(_wordClassName, (string)_word.Caption);
              _wordObj = new DisposableCOM<Word.Application>(_word);
              container.Resolve<IEventService>().Subscribe("Closed", "Application", 
                  (obj) => 
                  {
                      Dispose();
                  });
        }

        #endregion

        #region IOfficeComponent Members

        /// <summary>
        /// Word's Run takes this many optional macro arguments; parameters beyond it are ignored.
        /// </summary>
        public const int MaxMacroParameters = 30;

        public object RunMacro(string macroName, params object[] parameters)
        {
            try
            {
                object[] args = new object[MaxMacroParameters];

                // Fills all 30 slots. With two parameters, slots 0 and 1 hold them and slots 2 to
                // 29 get Missing. A null parameters array leaves every slot Missing.
                for (int i = 0; i < args.Length; ++i)
                {
                    args[i] = parameters != null && i < parameters.Length ? parameters[i] : Missing;
                }

                int nParam = 0;

                // Arguments are evaluated left to right, so the post-increments pass args[0]
                // through args[29] in order, by ref as Run requires.
                return _word.Run(macroName
                        , ref args[nParam++], ref args[nParam++], ref args[nParam++]
                        , ref args[nParam++], ref args[nParam++], ref args[nParam++]
                        , ref args[nParam++], ref args[nParam++], ref args[nParam++]
                        , ref args[nParam++], ref args[nParam++], ref args[nParam++]
                        , ref args[nParam++], ref args[nParam++], ref args[nParam++]
                        , ref args[nParam++], ref args[nParam++], ref args[nParam++]
                        , ref args[nParam++], ref args[nParam++], ref args[nParam++]
                        , ref args[nParam++], ref args[nParam++], ref args[nParam++]
                        , ref args[nParam++], ref args[nParam++], ref args[nParam++]
                        , ref args[nParam++], ref args[nParam++], ref args[nParam++]
                        );
            }
            catch (Exception exc)
            {
                // Failures are logged and null is returned, the same result as a macro that
                // returns nothing.
                exc.Log(MethodBase.GetCurrentMethod());
            }

            return null;
        }

        public double OfficeVersion
        {
            get;
            private set;
        }

        public IntPtr OfficeHandle
        {
            get;
            private set;
        }

        public void RentOfficeApplicationInstance<OfficeApp_T>(Action<OfficeApp_T> action)
        {
            // A PowerPoint request gets a PowerPoint instance created on first use and kept for
            // later calls. A request for any type other than PowerPoint or Word Application throws
            // InvalidOperationException.
            if (typeof(OfficeApp_T) == typeof(PowerPoint.Application))
            {
                if (_pptApp == null)
                    _pptApp = new PowerPoint.ApplicationClass();

                action((OfficeApp_T)(object)_pptApp);
            }
            else
            {
                if (_word == null)
                    throw new ArgumentNullException("_word");

                if (typeof(OfficeApp_T) != typeof(Word.Application))
                    throw new InvalidOperationException();

                action((OfficeApp_T)(object)_word);
            }
        }

        public string OfficeToolsAssemblyPath
        {
            get
            {
                // The path is read from registry settings, not from the Word instance.
                return RegistrySettings.CurrentPathName.Value;
            }
        }
        #endregion

        #region IDispose Members

        private bool _isDisposed;

        /// <summary>
        /// The finalizer runs the same Dispose as callers do.
        /// </summary>
        ~WordComponent()
        {
            Dispose();
        }

        public void Dispose()
        {
            // The flag makes repeated calls do nothing, for example the Closed handler followed by
            // the finalizer.
            if (_isDisposed)
                return;

            if (_wordObj != null)
            {
                _wordObj.Dispose();
            }

            if (_pptApp != null)
            {
                COMMarshaller.ReleaseObject(_pptApp);
            }

            _isDisposed = true;
        }

        #endregion
    }
}

/*
 * Builds one application context per process id and caches it in a static map of weak references.
 * GetApplicationContext returns a cached context while it is alive and not disposed; otherwise it
 * runs Bootstrap. Bootstrap records process facts and creates the container whose type name comes
 * from bootstrapper.config. It then registers the context and lazy delegates for the Office
 * application and component, applies the configured registrations, and finally calls the
 * configured initializers. The configuration is parsed once and kept in a static field. The
 * directory it is read from is computed once in a static initializer.
 */
using Talrotro.OfficeTools.Infrastructure.Bootstrapping.Configuration;
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
using Talrotro.OfficeTools.Infrastructure.Common.Extensions;
using Talrotro.OfficeTools.Infrastructure.Common.Types;
using Talrotro.OfficeTools.Infrastructure.Hosts.Contracts;
using Talrotro.OfficeTools.Infrastructure.Hosts.Types;
using Talrotro.OfficeTools.Infrastructure.Office.Contracts;
using Talrotro.Util;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Word = Microsoft.Office.Interop.Word;

namespace Talrotro.OfficeTools.Infrastructure.Bootstrapping.Types
{
    /// <summary>
    /// Its extension methods are private and take ApplicationContext, so only this class calls
    /// them.
    /// </summary>
    public static class Bootstrapper
    {
        #region Private Fields

        /// <summary>
        /// Filled by the BootstrapperConfiguration getter on its first read.
        /// RegisterConfigurationTypes and CallInitializers read this field directly, so they depend
        /// on Bootstrap reading the property first, which its container creation does.
        /// </summary>
        private static BootstrapperConfiguration _bootstrapperConfiguration = null;

        #endregion Private Fields

        #region Private Properties

        private static BootstrapperConfiguration BootstrapperConfiguration
        {
            get
            {
                // Nothing here resets the field, so edits to bootstrapper.config after a
                // successful parse are not picked up. A missing file or a failed parse throws
                // before the assignment, which leaves the field null, and the next read tries
                // again.
                if (_bootstrapperConfiguration == null)
                {
                    // The reader is closed also when deserialization throws.
                    using (var reader = new StreamReader(CurrentPath + "\\bootstrapper.config"))
                    {
                        _bootstrapperConfiguration = Serializer.Instance.LoadXMLString<BootstrapperConfiguration>(reader.ReadToEnd());
                    }
                }

                return _bootstrapperConfiguration;
            }
        }

        #endregion Private Properties

        #region Private Methods

        /// <summary>
        /// Turns each configured registration into a container call, in file order. Both type names
        /// are resolved with throwOnError set, so a name that cannot be loaded raises an exception;
        /// the catch logs it and moves on to the next entry. Only TypeLoadException is caught, so
        /// other failures, such as a missing assembly file, end the loop and propagate out of
        /// Bootstrap.
        /// </summary>
        private static void RegisterConfigurationTypes(this ApplicationContext appContext)
        {
            if (_bootstrapperConfiguration.Registrations == null)
                return;

            foreach (var registration in BootstrapperConfiguration.Registrations)
            {
                try
                {
                    // Any name containing the ICommand full name maps to the ICommand type
                    // referenced here instead of going through Type.GetType. For example, both
                    // "System.Windows.Input.ICommand" and an assembly-qualified form of it give
                    // typeof(ICommand).
                    var registerType = (registration.RegisterType.Contains("System.Windows.Input.ICommand")
                                        ? typeof(ICommand)
                                        : Type.GetType(registration.RegisterType, true));

                    var type = (registration.Type.Contains("System.Windows.Input.ICommand")
                                ? typeof(ICommand)
                                : Type.GetType(registration.Type, true));

                    // Both branches pass the same registered type, name, implementation type and
                    // Setters from the entry; IsInstance only picks which container method
                    // receives them.
                    if (registration.IsInstance)
                        appContext.Container.RegisterInstanceType(registerType, registration.RegisterName, type, registration.Setters);
                    else
                        appContext.Container.Register(registerType, registration.RegisterName, type, registration.Setters);
                }
                catch (TypeLoadException ex)
                {
                    ex.Log(MethodInfo.GetCurrentMethod());
                }

            }
        }

        /// <summary>
        /// Creates and runs each configured initializer in file order, after all registrations, so
        /// an initializer can resolve anything the configuration registered. An exception from
        /// CreateObject or Initialize stops the remaining initializers and propagates out of
        /// Bootstrap.
        /// </summary>
        private static void CallInitializers(this ApplicationContext appContext)
        {
            if (_bootstrapperConfiguration.Initializers == null)
                return;

            foreach (var init in _bootstrapperConfiguration.Initializers)
            {
                var initializer = init.CreateObject<Bootstrapping.Contracts.IInitializer>(appContext.Container);
                initializer.Initialize(appContext.Container);
            }
        }

        private static void Bootstrap(this ApplicationContext appContext,
                                        Func<object> getOfficeApplication,
                                        uint processID)
        {
            // Example: if processID is 4120 and the current process is also 4120, the context is
            // in-process. With 7300 it is not, and the Office application delegates below then
            // wrap the returned COM object in DisposableCOM.
            appContext.IsInProcess = Process.GetCurrentProcess().Id == (int)processID;
            appContext.ContextProcessID = processID;
            // The same directory bootstrapper.config is read from.
            appContext.DirectoryPath = CurrentPath;
            // The context is cached before the container is built. If bootstrapping fails,
            // GetApplicationContext drops the entry again.
            AppContextCache[processID] = new WeakReference(appContext);
            // The handler captures processID, so disposing the context removes its cache entry,
            // and the next GetApplicationContext for that id bootstraps anew.
            appContext.Disposed += (s, e) => { AppContextCache.Remove(processID); };
            // ContainerType must name a type that Type.GetType can load and that has a public
            // parameterless constructor. A type that does not implement IContainer fails the cast
            // with InvalidCastException. This is also the first read of the configuration
            // property, which loads the file.
            appContext.Container = (IContainer)Activator.CreateInstance(Type.GetType(BootstrapperConfiguration.ContainerType, true));
            
            // Ensure that applicationContext gets registered
            appContext.Container.RegisterInstance<IApplicationContext>(appContext);

            // Register the Office application with a delegate
            appContext.Container.RegisterInstanceDelegate<Excel.Application>(() =>
            {
                // The current Office application
                Excel.Application app = getOfficeApplication() as Excel.Application;

                // Track as a disposable COM object in case this is an out-of-process COM object 
                if (app != null && ! appContext.IsInProcess)
                {
                    // The wrapper is registered in the container each time this delegate runs with
                    // an out-of-process application. In-process calls return the object without a
                    // wrapper.
                    var disposableApp = new DisposableCOM<Excel.Application>(app);
                    appContext.Container.RegisterInstance<DisposableCOM<Excel.Application>>(disposableApp);
                }

                // Because of the as cast, only the delegate matching the running Office
                // application returns non-null. For example, when getOfficeApplication yields a
                // Word application, this Excel delegate returns null and registers nothing; the
                // PowerPoint and Word delegates follow the same pattern.
                return app;
            });

            appContext.Container.RegisterInstanceDelegate<PowerPoint.Application>(() =>
            {
                // The current Office application
                PowerPoint.Application app = getOfficeApplication() as PowerPoint.Application;

                // Track as a disposable COM object in case this is an out-of-process COM object 
                if (app != null && !appContext.IsInProcess)
                {
                    var disposableApp = new DisposableCOM<PowerPoint.Application>(app);
                    appContext.Container.RegisterInstance<DisposableCOM<PowerPoint.Application>>(disposableApp);
                }

                return app;
            });

            appContext.Container.RegisterInstanceDelegate<Word.Application>(() =>
            {
                // The current Office application
                Word.Application app = getOfficeApplication() as Word.Application;

                // Track as a disposable COM object in case this is an out-of-process COM object 
                if (app != null && !appContext.IsInProcess)
                {
                    var disposableApp = new DisposableCOM<Word.Application>(app);
                    appContext.Container.RegisterInstance<DisposableCOM<Word.Application>>(disposableApp);
                }

                return app;
            });

            // Register the Office component
            appContext.Container.RegisterInstanceDelegate<IOfficeComponent>(() =>
            {
                // Resolution order is Excel, then PowerPoint, then Word. The first component whose
                // TryResolve is non-null is returned, and null is returned if none is registered.
                // The matching branch calls TryResolve twice, once to test and once to fetch.
                IOfficeComponent officeComponent = null;           

                if (appContext.Container.TryResolve<IExcelComponent>() != null)
                {
                    officeComponent = appContext.Container.TryResolve<IExcelComponent>();
                }
                else if (appContext.Container.TryResolve<IPowerPointComponent>() != null)
                {
                    officeComponent = appContext.Container.TryResolve<IPowerPointComponent>();
                }
                else if (appContext.Container.TryResolve<IWordComponent>() != null)
                {
                    officeComponent = appContext.Container.TryResolve<IWordComponent>();
                }
               
                return officeComponent;
            });

            // Runs only after the container and the built-in registrations exist, since both
            // extension methods work through appContext.Container.
            appContext.RegisterConfigurationTypes();

            appContext.CallInitializers();
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// The other four overloads all end here. getApplication is not called here; it is captured
        /// by the Office application delegates and runs only when one of them is invoked.
        /// </summary>
        public static IApplicationContext GetApplicationContext(Func<object> getApplication,
                                                                uint processId)
        {
            WeakReference appContextRef = null;
            ApplicationContext appContext = null;

            // The weak reference lets the context be collected when no caller holds it. A
            // collected target reads as null, and both that case and a disposed context lead to
            // the entry being removed and a fresh context being built.
            if (AppContextCache.TryGetValue(processId, out appContextRef))
            {
                appContext = appContextRef.Target as ApplicationContext;

                if (appContext != null && !appContext.IsDisposed)
                    return appContext;
                else
                    AppContextCache.Remove(processId);
            }

            appContext = new ApplicationContext();
            try
            {
                Bootstrap(appContext, getApplication, processId);
            }
            catch
            {
                // A half-built context is not kept, so the next call bootstraps again.
                AppContextCache.Remove(processId);
                throw;
            }
            return appContext;
        }

        public static IApplicationContext GetApplicationContext(string rotID, uint processID)
        {
            // The lambda defers RunningTableUtil.GetObject, so the lookup by rotID happens each
            // time the delegate is invoked, not at bootstrap.
            return GetApplicationContext(() => RunningTableUtil.GetObject(rotID), processID);
        }

        public static IApplicationContext GetApplicationContext(string rotID)
        {
            // Uses the current process id, so the resulting context counts as in-process.
            uint processId = (uint)Process.GetCurrentProcess().Id;
            return GetApplicationContext(rotID, processId);
        }

        public static IApplicationContext GetApplicationContext(Func<object> getApplication)
        {
            uint processId = (uint)Process.GetCurrentProcess().Id;
            return GetApplicationContext(getApplication, processId);
        }

        public static IApplicationContext GetApplicationContext()
        {
            uint processId = (uint)Process.GetCurrentProcess().Id;
            // The getter returns null, so all three Office application delegates yield null and
            // register no DisposableCOM. The IOfficeComponent delegate does not use the getter.
            return GetApplicationContext(() => { return null; }, processId);
        }

        #endregion Public Methods

        #region Public Properties
        // Static Fields

        private static readonly string CurrentPath = ApiRegistrySettings.IsConfigMigrationEnabled
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Talrotro",
                        "Office Tools",
                        "PowerTools")
            : new PersistentSettingRegistry<string>
                (new TalrotroRegistryKey<HKeyLocalMachine>("Office Tools\\Settings", readOnly: false),
                 "Path Name", string.Empty).Value;

        /// <summary>
        /// With config migration enabled, CurrentPath is LocalApplicationData\Talrotro\Office
        /// Tools\PowerTools. Otherwise it is the "Path Name" value read under the "Office
        /// Tools\Settings" registry key.
        /// </summary>
        public static string ConfigurationDirectoryPath => CurrentPath;

        // Static Fields
        private static readonly IDictionary<uint, WeakReference> AppContextCache
            = new Dictionary<uint, WeakReference>();
        #endregion Public Properties

    }
}

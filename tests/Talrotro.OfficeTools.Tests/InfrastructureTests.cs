/*
 * Exercises the infrastructure layer through its public calls: the bootstrapper building a context
 * from the config that TestHost writes, the container's registration and injection, the
 * serializer's XML and binary round trips, the event service's handler order, the command service
 * and the preferences manager's file handling. Tests that bootstrap share TestHost's static
 * Initializer, whose Fail and Initialized fields carry state from one test to the next. The
 * failing-bootstrap test therefore resets Fail in a finally block before it bootstraps again, and
 * contexts are disposed by using blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Input;
using System.Xml;
using Talrotro.OfficeTools.Infrastructure.Bootstrapping.Types;
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
using Talrotro.OfficeTools.Infrastructure.Common.Types;
using Talrotro.OfficeTools.Infrastructure.Office.Contracts;
using Talrotro.OfficeTools.Infrastructure.Preferences;
using Talrotro.OfficeTools.Infrastructure.Services.Contracts;
using Talrotro.OfficeTools.Infrastructure.Services.Types;
using Xunit;

namespace Talrotro.OfficeTools.Tests
{
    /// <summary>
    /// Taking TestHost as a class fixture makes xUnit construct it, and so run its static
    /// constructor, before any test here bootstraps a context.
    /// </summary>
    public class InfrastructureTests : IClassFixture<TestHost>
    {
        [Fact]
        public void BootstrapsAContextFromTheConfiguration()
        {
            using (var context = TestHost.Context(TestHost.Excel()))
            {
                var container = context.Container;
                Assert.IsType<EventService>(container.Resolve<IEventService>());
                // Two resolutions give the same object, so the configured IEventService is a
                // single instance, unlike the type-registered IGreeter in the container test,
                // which yields a new object each time.
                Assert.Same(container.Resolve<IEventService>(), container.Resolve<IEventService>());
                // A named registration: the command is looked up by the name "ActivateView" rather
                // than by type alone.
                Assert.NotNull(container.Resolve<ICommand>("ActivateView"));
                // 42 comes from the Setter element that TestHost adds to the Configured
                // registration. The bootstrap also succeeds although the config holds a
                // registration for a type that cannot be loaded.
                Assert.Equal(42, container.Resolve<TestHost.Configured>().Count);
                // The initializer listed in the config is handed the very container that this
                // context exposes.
                Assert.Same(container, TestHost.Initializer.Initialized);
                // Passing an Excel application to Context makes the resolved IOfficeComponent an
                // ExcelComponent.
                Assert.IsType<Infrastructure.Office.Types.ExcelComponent>(container.Resolve<IOfficeComponent>());
            }
        }

        public interface IGreeter { string Greet(); }
        public class Greeter : IGreeter { public string Greet() => "hello"; }
        /// <summary>
        /// Its only constructor takes an IGreeter, so resolving Host makes the container supply
        /// one.
        /// </summary>
        public class Host
        {
            public Host(IGreeter greeter) { Greeter = greeter; }
            public IGreeter Greeter { get; }
        }

        [Fact]
        public void ABootstrapThatFailsIsNotKeptAndTheNextCallBootstrapsAgain()
        {
            // Fail is static. The finally block resets it even when the assertion fails, so later
            // tests do not bootstrap into a failing initializer.
            TestHost.Initializer.Fail = true;
            try
            {
                Assert.Throws<InvalidOperationException>(() => TestHost.Context(TestHost.Excel()));
            }
            finally
            {
                TestHost.Initializer.Fail = false;
            }

            // After the failure, a second call must build a context whose container reaches
            // Initialize, which is what the assertion checks.
            using (var context = TestHost.Context(TestHost.Excel()))
            {
                Assert.Same(context.Container, TestHost.Initializer.Initialized);
            }
        }

        [Fact]
        public void ContainerInjectsRegistrationsAndForgetsUnregisteredOnes()
        {
            var container = new Container();
            container.Register<IGreeter>(typeof(Greeter));
            container.Register<Host>(typeof(Host));

            Assert.Equal("hello", container.Resolve<Host>().Greeter.Greet());
            // Registering by type gives a new Greeter on every Resolve.
            Assert.NotSame(container.Resolve<IGreeter>(), container.Resolve<IGreeter>());

            container.Unregister<IGreeter>(false);
            // Once the type is unregistered, TryResolve returns null, while Resolve throws
            // ContainerException.
            Assert.Null(container.TryResolve<IGreeter>());
            Assert.Throws<ContainerException>(() => container.Resolve<IGreeter>());
        }

        private class Shared : IDisposable
        {
            /// <summary>
            /// Set only by Dispose, so the test can see whether anything disposed the instance.
            /// </summary>
            public bool Disposed;
            public void Dispose() => Disposed = true;
        }

        [Fact]
        public void ADroppedContainerOrSyncContextLeavesWhatItHoldsToItsOtherUsers()
        {
            var shared = new Shared();
            System.Windows.Forms.Form form = null;
            // Made on a thread of its own, so that nothing on this one still points at them.
            var thread = new System.Threading.Thread(() =>
            {
                new Container().RegisterInstance(shared);
                // Reads the private _syncForm field by reflection, so that the form stays
                // reachable from the test after its SyncContext becomes garbage.
                form = (System.Windows.Forms.Form)typeof(SyncContext).GetField("_syncForm", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .GetValue(new SyncContext());
            });
            thread.Start();
            thread.Join();
            // Collecting and then waiting for pending finalizers makes sure that any finalizer of
            // the dropped container or SyncContext has run before the assertions.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            Assert.False(shared.Disposed);
            Assert.False(form.IsDisposed);
        }

        [Fact]
        public void SerializerRoundTripsXml()
        {
            var preferences = new Preferences();
            // Flipping ShowValues away from its default means the loaded value can only have come
            // from the XML.
            preferences.SmartTracePreferences.ShowValues = !preferences.SmartTracePreferences.ShowValues;

            var xml = Serializer.Instance.GetXMLString(preferences);
            var loaded = Serializer.Instance.LoadXMLString<Preferences>(xml);

            Assert.StartsWith("<?xml", xml);
            // The XML root is configuration, the same root as in the preferences file.
            Assert.Contains("<configuration", xml);
            Assert.Equal(preferences.SmartTracePreferences.ShowValues, loaded.SmartTracePreferences.ShowValues);

            // Non-ASCII letters and an apostrophe check that the byte path keeps encoding and
            // escaping intact.
            preferences.DataInWordPreferences.DateFormat = "d. MMMM yyyy, à l'échéance";
            var fromBytes = Serializer.Instance.LoadXMLBytes<Preferences>(Serializer.Instance.GetXMLBytes(preferences));
            Assert.Equal(preferences.DataInWordPreferences.DateFormat, fromBytes.DataInWordPreferences.DateFormat);
        }

        [Fact]
        public void SerializerLoadsABinaryStreamOnlyOfTheTypesItsDataHolds()
        {
            var preferences = new Preferences();
            preferences.SmartTracePreferences.ShowValues = !preferences.SmartTracePreferences.ShowValues;

            var loaded = Serializer.Instance.LoadBinaryStream<Preferences>(Serializer.Instance.GetBinaryStream(preferences));
            Assert.Equal(preferences.SmartTracePreferences.ShowValues, loaded.SmartTracePreferences.ShowValues);

            // Loading a serialized Version as Preferences throws SerializationException.
            Assert.Throws<SerializationException>(() => Serializer.Instance.LoadBinaryStream<Preferences>(Serializer.Instance.GetBinaryStream(new Version(1, 2))));
        }

        [Fact]
        public void EventServiceCallsTheSourcesHandlersThenTheSourcelessOnes()
        {
            var service = new EventService();
            var calls = new List<string>();
            Action<object> fromExcel = p => calls.Add("excel:" + p);
            Action<object> fromAny = p => calls.Add("any:" + p);
            service.Subscribe("Closed", "Excel", fromExcel);
            service.Subscribe("Closed", null, fromAny);

            // Trace: publish 1 from Excel calls fromExcel and then fromAny. Publish 2 from Word
            // reaches only fromAny. After the unsubscribe, publish 3 from Excel reaches only
            // fromAny, giving the four expected entries.
            service.PublishEvent("Closed", "Excel", 1);
            service.PublishEvent("Closed", "Word", 2);
            service.Unsubscribe("Closed", "Excel", fromExcel);
            service.PublishEvent("Closed", "Excel", 3);

            Assert.Equal(new[] { "excel:1", "any:1", "any:2", "any:3" }, calls);

            // A handler that unsubscribes while it is called: the ones after it are still called.
            Action<object> once = null;
            // During publish 4 the order is any, once, after. Once has removed itself by publish
            // 5, so only any and after run then.
            once = p => { calls.Add("once:" + p); service.Unsubscribe("Closed", null, once); };
            Action<object> after = p => calls.Add("after:" + p);
            service.Subscribe("Closed", null, once);
            service.Subscribe("Closed", null, after);
            calls.Clear();
            service.PublishEvent("Closed", "Excel", 4);
            service.PublishEvent("Closed", "Excel", 5);

            Assert.Equal(new[] { "any:4", "once:4", "after:4", "any:5", "after:5" }, calls);
            // Keeps each delegate reachable up to here, so the result does not depend on how
            // strongly the service holds its handlers.
            GC.KeepAlive(fromExcel);
            GC.KeepAlive(fromAny);
            GC.KeepAlive(once);
            GC.KeepAlive(after);
        }

        [Fact]
        public void CommandServiceRunsDelegateAndMacroCommands()
        {
            var excel = TestHost.Excel();
            using (var context = TestHost.Context(excel))
            {
                var service = context.Container.Resolve<ICommandService>();
                object received = null;
                // The can-execute check rejects a null parameter, so executing with null leaves
                // received at null.
                service.RegisterDelegateCommand("Remember", p => received = p, p => p != null);
                service.RegisterMacroCommand("Hotkeys", "AssignPowerToolsHotkeys");

                service.ExecuteCommand("Remember", null);
                Assert.Null(received);
                service.ExecuteCommand("Remember", "x");
                Assert.Equal("x", received);

                // The array's items are passed as the macro's arguments. Excel records the hotkey
                // text in AssignedHotkeys.
                service.ExecuteCommand("Hotkeys", new object[] { "Ctrl+Shift+T" });
                Assert.Equal("Ctrl+Shift+T", excel.AssignedHotkeys);
            }
        }

        [Fact]
        public void PreferencesAreSavedAndLoadedKeepingSectionsOfTheOldFile()
        {
            var file = Path.Combine(TestHost.ConfigDirectory, "BBPTConfig.xml");
            // The file sits in ConfigDirectory, the folder that TestHost points the path setting
            // at. Foo is a section unknown to Preferences.
            File.WriteAllText(file, "<configuration><Foo a=\"1\" /><SmartTracePreferences ShowValues=\"false\" /></configuration>");
            var manager = PreferencesManager.Instance;

            manager.LoadPreferences();
            Assert.False(manager.Preferences.SmartTracePreferences.ShowValues);
            manager.Preferences.SmartTracePreferences.ShowValues = true;
            manager.SavePreferences();
            // Replacing Preferences before loading ensures that the true value must come from the
            // saved file.
            manager.Preferences = new Preferences();
            manager.LoadPreferences();

            Assert.True(manager.Preferences.SmartTracePreferences.ShowValues);
            var saved = new XmlDocument();
            saved.Load(file);
            // The unknown Foo section survives the save with its attribute, and that attribute is
            // not copied onto the root element.
            Assert.Equal("1", saved.SelectSingleNode("/configuration/Foo/@a")?.Value);
            Assert.Null(saved.DocumentElement.Attributes["a"]);

            // An unreadable earlier file fails the save, and leaves the file free to be written again.
            File.WriteAllText(file, "<configuration><Foo");
            // No exception reaches the test here. The next save into a readable file succeeds,
            // which shows that the failed one let go of the file.
            manager.SavePreferences();
            File.WriteAllText(file, "<configuration />");
            manager.SavePreferences();
            Assert.Contains("SmartTracePreferences", File.ReadAllText(file));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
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
    public class InfrastructureTests : IClassFixture<TestHost>
    {
        [Fact]
        public void BootstrapsAContextFromTheConfiguration()
        {
            using (var context = TestHost.Context(TestHost.Excel()))
            {
                var container = context.Container;
                Assert.IsType<EventService>(container.Resolve<IEventService>());
                Assert.Same(container.Resolve<IEventService>(), container.Resolve<IEventService>());
                Assert.NotNull(container.Resolve<ICommand>("ActivateView"));
                Assert.Equal(42, container.Resolve<TestHost.Configured>().Count);
                Assert.Same(container, TestHost.Initializer.Initialized);
                Assert.IsType<Infrastructure.Office.Types.ExcelComponent>(container.Resolve<IOfficeComponent>());
            }
        }

        public interface IGreeter { string Greet(); }
        public class Greeter : IGreeter { public string Greet() => "hello"; }
        public class Host
        {
            public Host(IGreeter greeter) { Greeter = greeter; }
            public IGreeter Greeter { get; }
        }

        [Fact]
        public void ContainerInjectsRegistrationsAndForgetsUnregisteredOnes()
        {
            var container = new Container();
            container.Register<IGreeter>(typeof(Greeter));
            container.Register<Host>(typeof(Host));

            Assert.Equal("hello", container.Resolve<Host>().Greeter.Greet());
            Assert.NotSame(container.Resolve<IGreeter>(), container.Resolve<IGreeter>());

            container.Unregister<IGreeter>(false);
            Assert.Null(container.TryResolve<IGreeter>());
            Assert.Throws<ContainerException>(() => container.Resolve<IGreeter>());
        }

        [Fact]
        public void SerializerRoundTripsXml()
        {
            var preferences = new Preferences();
            preferences.SmartTracePreferences.ShowValues = !preferences.SmartTracePreferences.ShowValues;

            var xml = Serializer.Instance.GetXMLString(preferences);
            var loaded = Serializer.Instance.LoadXMLString<Preferences>(xml);

            Assert.StartsWith("<?xml", xml);
            Assert.Contains("<configuration", xml);
            Assert.Equal(preferences.SmartTracePreferences.ShowValues, loaded.SmartTracePreferences.ShowValues);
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

            service.PublishEvent("Closed", "Excel", 1);
            service.PublishEvent("Closed", "Word", 2);
            service.Unsubscribe("Closed", "Excel", fromExcel);
            service.PublishEvent("Closed", "Excel", 3);

            Assert.Equal(new[] { "excel:1", "any:1", "any:2", "any:3" }, calls);
            GC.KeepAlive(fromExcel);
            GC.KeepAlive(fromAny);
        }

        [Fact]
        public void CommandServiceRunsDelegateAndMacroCommands()
        {
            var excel = TestHost.Excel();
            using (var context = TestHost.Context(excel))
            {
                var service = context.Container.Resolve<ICommandService>();
                object received = null;
                service.RegisterDelegateCommand("Remember", p => received = p, p => p != null);
                service.RegisterMacroCommand("Hotkeys", "AssignPowerToolsHotkeys");

                service.ExecuteCommand("Remember", null);
                Assert.Null(received);
                service.ExecuteCommand("Remember", "x");
                Assert.Equal("x", received);

                service.ExecuteCommand("Hotkeys", new object[] { "Ctrl+Shift+T" });
                Assert.Equal("Ctrl+Shift+T", excel.AssignedHotkeys);
            }
        }

        [Fact]
        public void PreferencesAreSavedAndLoadedKeepingSectionsOfTheOldFile()
        {
            var file = Path.Combine(TestHost.ConfigDirectory, "BBPTConfig.xml");
            File.WriteAllText(file, "<configuration><Foo a=\"1\" /><SmartTracePreferences ShowValues=\"false\" /></configuration>");
            var manager = PreferencesManager.Instance;

            manager.LoadPreferences();
            Assert.False(manager.Preferences.SmartTracePreferences.ShowValues);
            manager.Preferences.SmartTracePreferences.ShowValues = true;
            manager.SavePreferences();
            manager.Preferences = new Preferences();
            manager.LoadPreferences();

            Assert.True(manager.Preferences.SmartTracePreferences.ShowValues);
            var saved = new XmlDocument();
            saved.Load(file);
            Assert.Equal("1", saved.SelectSingleNode("/configuration/Foo/@a")?.Value);
            Assert.Null(saved.DocumentElement.Attributes["a"]);
        }
    }
}

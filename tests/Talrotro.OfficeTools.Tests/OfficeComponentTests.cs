/*
 * Checks the Office component classes: the PowerPoint and Word components bootstrapped over a
 * given application object, the smart-client components that forward to an IOfficeHost, the
 * ActivateView command and DisposableCOM's retries of rejected calls. The application classes are
 * set up through members such as HWND, Version, Macros and RejectedCalls, and each test compares
 * what the component reports against them. Bootstrapped components are expected to dispose
 * themselves when the event service publishes Closed from the Application source. IsDisposed reads
 * that state through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Talrotro.OfficeTools.Infrastructure.Common.Types;
using Talrotro.OfficeTools.Infrastructure.Office.Contracts;
using Talrotro.OfficeTools.Infrastructure.Office.Types;
using Talrotro.OfficeTools.Infrastructure.Services.Contracts;
using Talrotro.OfficeTools.Infrastructure.UI.Contracts;
using Talrotro.Util;
using Talrotro.Util.ServiceAdapters;
using Xunit;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace Talrotro.OfficeTools.Tests
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class OfficeComponentTests : IClassFixture<TestHost>
    {
        /// <summary>
        /// Reads the private _isDisposed flag. For a component type without that field, GetField
        /// returns null and this throws.
        /// </summary>
        private static bool IsDisposed(IOfficeComponent component) =>
            (bool)component.GetType().GetField("_isDisposed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(component);

        [Fact]
        public void PowerPointComponentRunsMacrosAndGoesWithTheApplication()
        {
            var ppt = new PowerPoint.ApplicationClass { HWND = 77, Version = "15.0" };
            // Macros maps a macro name to a function of its arguments, so RunMacro("Module1.Add",
            // 2, 3) returns 5.
            ppt.Macros["Module1.Add"] = args => (int)args[0] + (int)args[1];
            using (var context = TestHost.Context(ppt))
            {
                // Creating the component through the container supplies its constructor
                // dependencies from this context.
                var component = context.Container.CreateInstance<PowerPointComponent>(typeof(PowerPointComponent));

                Assert.Equal(5, component.RunMacro("Module1.Add", 2, 3));
                // A macro name missing from Macros gives null rather than an exception.
                Assert.Null(component.RunMacro("Module1.Missing"));
                // The version string "15.0" is reported as the number 15.0, and HWND 77 as the
                // handle.
                Assert.Equal(15.0, component.OfficeVersion);
                Assert.Equal(new IntPtr(77), component.OfficeHandle);
                PowerPoint.Application rented = null;
                component.RentOfficeApplicationInstance<PowerPoint.Application>(app => rented = app);
                Assert.Same(ppt, rented);
                // Asking a PowerPoint component for a Word application throws, whereas the Word
                // component below creates a PowerPoint application instead.
                Assert.Throws<InvalidOperationException>(() => component.RentOfficeApplicationInstance<Word.Application>(app => { }));

                // Publishing Closed from the Application source disposes the component, tying its
                // lifetime to the application's.
                context.Container.Resolve<IEventService>().PublishEvent("Closed", "Application", null);
                Assert.True(IsDisposed(component));
            }
        }

        [Fact]
        public void WordComponentRunsMacrosAndGoesWithTheApplication()
        {
            var word = new Word.ApplicationClass { Version = "16.0" };
            word.Macros["Greet"] = args => "Hello " + args[0];
            using (var context = TestHost.Context(word))
            {
                var component = new WordComponent(context.Container);

                Assert.Equal("Hello Ann", component.RunMacro("Greet", "Ann"));
                Assert.Equal(16.0, component.OfficeVersion);
                // No HWND is set on this application, and the handle comes back as IntPtr.Zero.
                Assert.Equal(IntPtr.Zero, component.OfficeHandle);
                Word.Application rented = null;
                component.RentOfficeApplicationInstance<Word.Application>(app => rented = app);
                Assert.Same(word, rented);
                PowerPoint.Application created = null;
                // Renting a different application type creates a new PowerPoint.ApplicationClass
                // rather than throwing.
                component.RentOfficeApplicationInstance<PowerPoint.Application>(app => created = app);
                Assert.IsType<PowerPoint.ApplicationClass>(created);

                context.Container.Resolve<IEventService>().PublishEvent("Closed", "Application", null);
                Assert.True(IsDisposed(component));
            }
        }

        /// <summary>The smart-client host's part, over an Excel stand-in.</summary>
        private class ExcelHost : IOfficeHost
        {
            public readonly Excel.ApplicationClass Excel = TestHost.Excel();
            public readonly List<string> Macros = new List<string>();
            /// <summary>
            /// Returns the argument count, so RunMacro("Refresh", 1, 2) returns 2 and shows that
            /// the arguments were forwarded.
            /// </summary>
            public object RunMacro(string macroName, params object[] parameters) { Macros.Add(macroName); return parameters.Length; }
            public double OfficeApplicationVersionNum => 16.0;
            public string OfficeToolsPlatformSpecificAssemblyPath => "/opt/tools/x64";
            public Type OfficeInteropType => typeof(Excel.Application);
            /// <summary>
            /// Hands over the one Excel application cast to T. A T that the application does not
            /// implement fails the cast.
            /// </summary>
            public void RentOfficeApplicationInstance<T>(Action<T> action) => action((T)(object)Excel);
        }

        [Fact]
        public void SmartClientComponentsForwardToTheHost()
        {
            var host = new ExcelHost();
            var component = new SmartClientOfficeComponent(host);

            Assert.Equal(2, component.RunMacro("Refresh", 1, 2));
            // InvokeOutOfProc is answered with false without reaching the host, which is why
            // Macros holds only "Refresh".
            Assert.Equal(false, component.RunMacro("InvokeOutOfProc"));
            Assert.Equal(new[] { "Refresh" }, host.Macros);
            Assert.Equal(16.0, component.OfficeVersion);
            Assert.Equal("/opt/tools/x64", component.OfficeToolsAssemblyPath);
            // The smart-client component cannot give a window handle, and reading it throws
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => component.OfficeHandle);
            Excel.Application rented = null;
            component.RentOfficeApplicationInstance<Excel.Application>(app => rented = app);
            Assert.Same(host.Excel, rented);
            Word.Application word = null, again = null;
            // Word is not the host's application, and two rentals return the same new Word
            // application, so the component keeps the one it made.
            component.RentOfficeApplicationInstance<Word.Application>(app => word = app);
            component.RentOfficeApplicationInstance<Word.Application>(app => again = app);
            Assert.IsType<Word.ApplicationClass>(word);
            Assert.Same(word, again);

            // The Word and PowerPoint variants take the same host and implement their
            // application-specific interfaces.
            Assert.IsAssignableFrom<IWordComponent>(new SmartClientWordComponent(host));
            Assert.IsAssignableFrom<IPowerPointComponent>(new SmartClientPowerPointComponent(host));
        }

        /// <summary>
        /// Records only the id passed to ActivateView(string). Every other member does nothing.
        /// </summary>
        private class ViewContainer : IViewContainer
        {
            public string Activated;
            public void ActivateView(string viewID) => Activated = viewID;
            public void ActivateView(IView view) { }
            public void DeactivateView(IView view) { }
            public void Hide(IView view) { }
            public IView ActiveView => null;
            public bool IsVisible(IView view) => false;
        }

        [Fact]
        public void ActivateViewCommandActivatesTheNamedViewInTheNamedContainer()
        {
            using (var context = TestHost.Context(TestHost.Excel()))
            {
                var main = new ViewContainer();
                context.Container.RegisterInstance<IViewContainer>("Main", main);

                // The parameter names the container and the view, separated by a comma: the
                // container registered as "Main" and the view "Settings".
                context.Container.Resolve<ICommandService>().ExecuteCommand("ActivateView", "Main,Settings");

                Assert.Equal("Settings", main.Activated);
            }
        }

        [Fact]
        public void DisposableComRetriesABusyCallUpToTheLimit()
        {
            // With these retry arguments the wrapper makes three attempts. Two rejections are
            // absorbed and the third call returns "True". With three rejections every attempt is
            // used up, the COMException reaches the caller and RejectedCalls is left at 0.
            var excel = new Excel.ApplicationClass { RejectedCalls = 2 };
            excel.Workbooks.Add();
            var wrapper = new DisposableCOM<Excel.Application>(excel, false);
            Func<Excel.Application, object> run = app => app.Run("xlTestForWorkbookRangeAndOpen", "Sheet1!A1", null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);

            Assert.Equal("True", wrapper.ExecuteRepeat(run, 2, 1));

            excel.RejectedCalls = 3;
            Assert.Throws<COMException>(() => wrapper.ExecuteRepeat(run, 2, 1));
            Assert.Equal(0, excel.RejectedCalls);

            excel.RejectedCalls = 1;
            // Execute makes a single attempt, so one rejection already throws.
            Assert.Throws<COMException>(() => wrapper.Execute(run));

            // The caller's handler decides which failures are tried again: here, none.
            excel.RejectedCalls = 1;
            // The handler returns false for the rejection, so it is not retried even though a
            // retry is still left.
            Assert.Throws<COMException>(() => wrapper.ExecuteRepeat(run, 2, 1, ex => false));
        }
    }
}

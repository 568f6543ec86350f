using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Office.Interop.Excel;
using Talrotro.OfficeTools.Infrastructure.Bootstrapping.Contracts;
using Talrotro.OfficeTools.Infrastructure.Bootstrapping.Types;
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
using Talrotro.OfficeTools.Infrastructure.Hosts.Contracts;
using Talrotro.Util;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talrotro.OfficeTools.Tests
{
    /// <summary>
    /// Does the installer's part once: the shipped bootstrapper.config and field file, with the test's own
    /// registrations added, in a folder that the "Path Name" setting points at. A class fixture, so
    /// that this is done before a test method touches the Bootstrapper.
    /// </summary>
    public class TestHost
    {
        public static readonly string ConfigDirectory = Path.Combine(Path.GetTempPath(), "talrotro-tests-" + Guid.NewGuid().ToString("N"));

        static TestHost()
        {
            Directory.CreateDirectory(ConfigDirectory);
            var config = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bootstrapper.config"));
            var tests = ", " + typeof(TestHost).Assembly.GetName().Name;
            config.Root.Element("Registrations").Add(
                new XElement("Registration", new XAttribute("RegisterType", typeof(Configured).FullName + tests), new XAttribute("IsInstance", "true"),
                    new XAttribute("Type", typeof(Configured).FullName + tests),
                    new XElement("Setters", new XElement("Setter", new XAttribute("Property", "Count"), new XAttribute("Value", "42")))),
                new XElement("Registration", new XAttribute("RegisterType", "No.Such.Type, No.Such.Assembly"), new XAttribute("Type", "No.Such.Type, No.Such.Assembly")));
            config.Root.Add(new XElement("Initializers", new XElement("Initializer", new XAttribute("Type", typeof(Initializer).FullName + tests))));
            config.Save(Path.Combine(ConfigDirectory, "bootstrapper.config"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FundamentalFieldsDB2.xml"), Path.Combine(ConfigDirectory, "FundamentalFieldsDB2.xml"));
            RegistrySettings.CurrentPathName.Value = ConfigDirectory;
        }

        /// <summary>A context over the application, as the add-in bootstraps it for its Office process.</summary>
        public static IApplicationContext Context(object application)
        {
            return Bootstrapper.GetApplicationContext(() => application);
        }

        /// <summary>An Excel stand-in with one workbook, Book1, and its sheets.</summary>
        public static ApplicationClass Excel(params string[] extraSheets)
        {
            var excel = new ApplicationClass();
            var book = excel.Workbooks.Add();
            foreach (var name in extraSheets)
                ((Worksheet)book.Worksheets.Add()).Name = name;
            return excel;
        }

        /// <summary>A cell's formula, and the value that Excel's calculation would show for it.</summary>
        public static void Fill(ApplicationClass excel, string cell, string formula, object value)
        {
            var range = (RangeClass)excel.get_Range(cell, null);
            range.Formula = formula;
            range.SetCalculatedValue(value);
        }

        /// <summary>Lets the pane take the results that its request threads hand to it.</summary>
        public static void WaitFor(Func<bool> done)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 10000)
                System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.DoEvents();
            Assert.True(done());
        }

        public class Configured
        {
            public int Count { get; set; }
        }

        public class Initializer : IInitializer
        {
            public static IContainer Initialized;
            public static bool Fail;

            public void Initialize(IContainer container)
            {
                if (Fail)
                    throw new InvalidOperationException("The initializer failed");
                Initialized = container;
            }
        }
    }
}

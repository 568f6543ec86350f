/*
 * A fixed-size help-enabled dialog window that hosts views and centers itself over the host
 * process's main window when it loads. When the user closes it, it only hides and publishes
 * "Hide", so it can be shown again. Once the application publishes "Closed", the next close goes
 * through and the form then publishes its own "Closed" event. The help button opens a topic picked
 * from the window title.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
using Talrotro.OfficeTools.Infrastructure.Hosts.Contracts;
using Talrotro.OfficeTools.Infrastructure.Properties;
using Talrotro.OfficeTools.Infrastructure.Services.Contracts;
using Talrotro.Util;
using static Talrotro.Util.WindowLocation;
using IContainer = Talrotro.OfficeTools.Infrastructure.Common.Contracts.IContainer;

namespace Talrotro.OfficeTools.Infrastructure.UI.Types.Views
{
    public class DialogViewContainerForm : Form
    {
        private IContainer _container;
        /// <summary>
        /// Set by the application's "Closed" event; while false, every user close is turned into a
        /// hide.
        /// </summary>
        private bool _applicationClosed;

        /// <summary>
        /// Fills lpRect with the screen rectangle of the given window.
        /// </summary>
        [DllImport("User32.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetWindowRect(IntPtr hWnd, ref RECT lpRect);
        public DialogViewContainerForm(IContainer container)
        {
            _container = container;
            InitializeComponent();

            var eventService = container.Resolve<IEventService>();
            // Close() from code reports UserClosing as well, so the application's close is marked
            // to let it through instead of only hiding the form.
            eventService.Subscribe("Closed", "Application", obj => { _applicationClosed = true; Close(); });
            FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing && !_applicationClosed)
                {
                    e.Cancel = true;
                    Hide();
                    eventService.PublishEvent("Hide", nameof(DialogViewContainer), "");
                }
            };

            // Centers on the host main window: a window at (100, 100) sized 800 by 600 has its
            // center at (500, 400), so a 740 by 640 form goes to (130, 80).
            Load += (s, e) =>
            {
                var rect = new RECT();
            
                var context = container.Resolve<IApplicationContext>();
            
                // Only the main window handle is read, so the Process object is disposed right
                // after.
                using (var process = System.Diagnostics.Process.GetProcessById((int)context.ContextProcessID))
                    GetWindowRect(process.MainWindowHandle, ref rect);
                var centerPoint = new Point(rect.Location.X + rect.Width/2, rect.Location.Y + rect.Height/2);
                Location = new Point(centerPoint.X - Width / 2, centerPoint.Y - Height / 2);
            };
        }

        /// <summary>
        /// Raised only after a close that was not cancelled, that is, after the application's
        /// "Closed" event.
        /// </summary>
        private void DialogViewContainerForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            _container.Resolve<IEventService>().PublishEvent("Closed", nameof(DialogViewContainerForm), null);
        }

        /// <summary>
        /// Falls back to the overview topic unless the title equals the hot key manager title
        /// resource.
        /// </summary>
        private void DialogViewContainerForm_HelpButtonClicked(object sender, CancelEventArgs e)
        {
            var helpContext = "Overview.htm";

            var windowedForm = sender as DialogViewContainerForm;
            if (windowedForm != null)
            {
                if (windowedForm.Text == Resources.TitleHotKeyManager)
                    helpContext = "Hot_Key_Manager.htm";
            }
                

            BofaddinImports.OFCUI_ShowHelp(helpContext);
            // Cancelling stops WinForms from entering its own context-help mode after the topic is
            // opened.
            e.Cancel = true;
        }

        private System.ComponentModel.IContainer components;
        private HelpProvider _helpProvider;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(DialogViewContainerForm));
            this._helpProvider = new HelpProvider();
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = (Image)resources.GetObject("$this.BackgroundImage");
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new Size(734, 602);
            this.DoubleBuffered = true;
            this.HelpButton = true;
            this._helpProvider.SetHelpKeyword(this, "");
            this._helpProvider.SetHelpNavigator(this, HelpNavigator.Topic);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(580, 400);
            this.Name = "DialogViewContainerForm";
            this._helpProvider.SetShowHelp(this, true);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Dialog";
            this.HelpButtonClicked += new CancelEventHandler(this.DialogViewContainerForm_HelpButtonClicked);
            this.FormClosed += new FormClosedEventHandler(this.DialogViewContainerForm_FormClosed);
            this.ResumeLayout(false);
        }
    }
}

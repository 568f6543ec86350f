/*
 * A tool window that hosts views as a tall pane along the right edge of the host process's main
 * window. On load it takes that window as owner and sizes itself from its rectangle. While the
 * lock button is on, it snaps back to its saved location after any move. A user close only hides
 * it and publishes "Hide", while the application's "Closed" event lets it close for real. A
 * "SetOwner" event reapplies the owner at any time.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
using Talrotro.OfficeTools.Infrastructure.Hosts.Contracts;
using Talrotro.OfficeTools.Infrastructure.Properties;
using Talrotro.OfficeTools.Infrastructure.Services.Contracts;
using Talrotro.Util;
using static Talrotro.Util.WindowLocation;

namespace Talrotro.OfficeTools.Infrastructure.UI.Types.Views
{
    public class PaneViewContainerForm : Form
    {
        /// <summary>
        /// Point the pane snaps back to while locked; set on load and each time the lock is turned
        /// back on.
        /// </summary>
        private Point _originalLocation;
        /// <summary>
        /// Main window handle of the host process, found on load; until then SetOwner passes a zero
        /// handle.
        /// </summary>
        private IntPtr _hwdOwner = IntPtr.Zero;
        private bool _applicationClosed;

        [DllImport("User32.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetWindowRect(IntPtr hWnd, ref RECT lpRect);
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hwndOwner, int nIndex, IntPtr dwNewLong);

        public PaneViewContainerForm(IContainer container) 
        {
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
                        eventService.PublishEvent("Hide", "PaneViewContainer","");
                    }
                };

            // Offsets are in pixels from the host window's right, top and bottom edges.
            Load += (s, e) =>
                {
                    var rect = new RECT();
                    const int topOffset = 150;
                    const int rightOffset = 20;
                    const int bottomOffset = 70;
                    var context = container.Resolve<IApplicationContext>();

                    using (var process = Process.GetProcessById((int)context.ContextProcessID))
                        _hwdOwner = process.MainWindowHandle;
                    GetWindowRect(_hwdOwner, ref rect);

                   
                    // The owner is applied before the pane is moved to its place beside the host
                    // window.
                    SetOwner();
                    // With the host at (0, 0), 1200 wide and 900 tall, and a pane 300 wide, the
                    // pane goes to (880, 150) and is made 900 - 150 - 70 = 680 tall.
                    this.Location = new Point(rect.Location.X + rect.Width - this.Size.Width-rightOffset,
                                              rect.Location.Y + topOffset);
                    this.Size = new Size(this.Size.Width, rect.Bottom - this.Location.Y-bottomOffset);
                    _originalLocation = Location;
                    // Attached only after the initial placement, so the moves made during load are
                    // not undone.
                    LocationChanged+= (a,b) =>
                                          {
                                              if (_locked)
                                              {
                                                  this.Location = _originalLocation;
                                              }
                                          };
                };
            // Lets a view container ask for the owner to be reapplied; ViewContainerBase publishes
            // this on every new activation.
            eventService.Subscribe("SetOwner", "PaneViewContainer", obj => SetOwner());
        }

        /// <summary>
        /// Starts locked, so the pane stays where load put it.
        /// </summary>
        private bool _locked = true;

        /// <summary>
        /// Turning the lock back on takes the current location as the new snap-back point, so
        /// unlocking, moving and locking again keeps the new place.
        /// </summary>
        private void buttonLocked_Click(object sender, EventArgs e)
        {
            _locked = !_locked;
            if (_locked)
            {
                _originalLocation = Location;
                buttonLocked.Image = Resources._16x16_lock;
            }
            else
            {
                buttonLocked.Image = Resources._16x16_unlock;
            }
               
        }
        private void SetOwner()
        {
            // Reading Handle creates the window if it does not exist yet, so this can run before
            // the form is shown.
            SetWindowLong(Handle, -8, _hwdOwner);
        }

        private System.ComponentModel.IContainer components;
        private Button buttonLocked;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The lock button starts with the lock image, which matches the initial value of _locked.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(PaneViewContainerForm));
            this.buttonLocked = new Button();
            this.SuspendLayout();
            this.buttonLocked.BackColor = Color.Transparent;
            this.buttonLocked.FlatAppearance.BorderColor = Color.Silver;
            this.buttonLocked.FlatAppearance.BorderSize = 0;
            this.buttonLocked.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.buttonLocked.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.buttonLocked.FlatStyle = FlatStyle.Flat;
            this.buttonLocked.Image = Resources._16x16_lock;
            this.buttonLocked.Location = new Point(3, 1);
            this.buttonLocked.Name = "buttonLocked";
            this.buttonLocked.Size = new Size(16, 16);
            this.buttonLocked.TabIndex = 8;
            this.buttonLocked.UseVisualStyleBackColor = false;
            this.buttonLocked.Click += new EventHandler(this.buttonLocked_Click);
            this.BackgroundImage = (Image)resources.GetObject("$this.BackgroundImage");
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new Size(284, 612);
            this.Controls.Add(this.buttonLocked);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PaneViewContainerForm";
            this.ShowInTaskbar = false;
            this.Text = "View Pane";
            this.ResumeLayout(false);
        }
    }
}

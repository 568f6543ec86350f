/*
 * A dialog that shows the page at Document in a WebBrowser. When the form loads, it sends a
 * metering event, refreshes the browser settings and navigates once. Document must therefore be
 * set before the form is shown.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Talrotro.Util;
using ApiV3DataAdaptor.Metering;

namespace Talrotro.OfficeTools.Transparency
{
	public class TransparencyReport : Form
	{
        private System.ComponentModel.IContainer components;
		private WebBrowser webBrowser;
		private Uri document;

		public TransparencyReport()
		{
			InitializeComponent();
		}

		public Uri Document
		{
			get { return document; }
			set { document = value; }
		}

		private void TransparencyReport_Load(object sender, EventArgs e)
		{
			ToolMetering.SendMeteringTailAsync("DataTransparency_SourceDocument_click");
			BrowserSettings.RefreshIESettings();
			webBrowser.Navigate(document);
		}

        /// <summary>
        /// The browser is disposed directly, separately from the components container.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			if( disposing )
			{
				webBrowser.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TransparencyReport));
			this.webBrowser = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();

			this.webBrowser.AccessibleDescription = null;
			this.webBrowser.AccessibleName = null;
			resources.ApplyResources(this.webBrowser, "webBrowser");
			this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser.Name = "webBrowser";
			
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this.webBrowser);
			this.Font = null;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TransparencyReport";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.TransparencyReport_Load);
			this.ResumeLayout(false);
		}
	}
}

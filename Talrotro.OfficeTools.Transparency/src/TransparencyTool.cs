/*
 * Shows where a value in an Excel cell or formula comes from, in a WinForms tool window. It reads
 * the cell's formula and data through Excel COM, turns them into request parameters via
 * `DataTransparencyFactory`, and sends those to three request managers: the breakdown list, the
 * field description and the period notes. The field description and period notes come back through
 * `RenderDescription` and `Render`. The constructor must run first, because `Initialize` creates
 * the factory; every activation then rebuilds the managers before it issues a request. Outside
 * smart-client hosts, `Load` attaches the window to Excel's task pane. A lock flag then pins the
 * window in place until the user tiles it or attachment fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Talrotro.Controls.ExtendedListViews;
using Talrotro.Excel.FormulaRendering;
using Talrotro.OfficeTools.CLRHost;
using Talrotro.OfficeTools.DataModel;
using Talrotro.OfficeTools.Tool;
using Talrotro.OfficeTools.Transparency.Controllers;
using Talrotro.OfficeTools.WindowsDocking;
using Talrotro.Util;
using Talrotro.Util.Excel;
using Talrotro.Util.Api.DataTypes;
using NLog;

namespace Talrotro.OfficeTools.Transparency
{
	public class TransparencyTool : ToolBase, ITransparencyPeriodNotesRenderer, IFieldDescriptionRenderer
	{
		/// <summary>
		/// Both values are passed as the limit and interval to `ReportReaderExcel` and
		/// `ExecuteCommandRepeat` for the cell-reading COM calls.
		/// </summary>
		private const int RETRY_LIMIT = 30000;
		private const int RETRY_INTERVAL = 10;
		/// <summary>
		/// `EvaluateCellReference` has exactly this signature.
		/// </summary>
		public delegate string ExcelEvaluatorDelegate(string book, string sheet, string namedRange, bool asDate = false);

		/// <summary>
		/// Filled by `GetWindowRect` through sequential marshalling, so the four fields must keep
		/// this order and type to match the Win32 layout.
		/// </summary>
		public struct RECT {
			public int Left;        // x position of upper-left corner
			public int Top;         // y position of upper-left corner
			public int Right;       // x position of lower-right corner
			public int Bottom;      // y position of lower-right corner
		}

		#region Fields

		/// <summary>
		/// Key used to find the Excel instance in the running object table; it is set from
		/// `ActivateAction` or the `Cookie` property and passed on to the controller.
		/// </summary>
		private string cookie;
		private string _fundamentalDBpath;
		/// <summary>
		/// File name checked for in `_fundamentalDBpath` each time the request managers are
		/// rebuilt.
		/// </summary>
		private string DATABASE_NAME = new FundamentalFieldsDBFile().Name;
		/// <summary>
		/// The three request managers are disposed and replaced on every activation, and disposed
		/// again in `Dispose`.
		/// </summary>
		private IRequestManager transparencyRequestManager;
		private IRequestManager fieldDescriptionRequestManager;
		private IRequestManager periodNotesRequestManager;
		private TransparencyToolController containerController;
		private TaskpaneWindowLocator taskpaneWinLocator;
		private DataTransparencyFactory _dataTransparencyFactory;
		private IScrollable scrollbarNavigator;
		/// <summary>
		/// While true, any move is undone by snapping back to `originalLocation`. It is cleared by
		/// tiling, by failed attachment, or when the window would not fit vertically on screen.
		/// </summary>
		private bool locationLocker = true;
		private Point originalLocation;
		private Microsoft.Office.Interop.Excel.Application app;
		private double excelVersion;
        private string initialExcelAddress;
		/// <summary>
		/// `isInTilingMode` marks a tiling in progress, `isTilingSender` marks that the next move
		/// is caused by the tool itself, and `isTiled` is the state shown by the tiling button.
		/// </summary>
		private bool isInTilingMode;
		private bool isTilingSender;
		private bool isTiled;
		private string helpKeyword;
		private bool _isSmartClient;
		
		private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

		const int SM_CYVIRTUALSCREEN = 79;

		#endregion
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
		#region Events
		/// <summary>
		/// Close button click delegate
		/// </summary>
		public delegate void CloseButtonClickedHandler(object sender, EventArgs e);
		/// <summary>
		/// Raised when the user clicks the close button
		/// </summary>
		public event CloseButtonClickedHandler OnCloseButtonClicked;
		#endregion
		#region Constructors
		public TransparencyTool()
		{
			Initialize();
			_isSmartClient = false;
		}

		public TransparencyTool(bool isSmartClient)
		{
			Initialize();
			_isSmartClient = isSmartClient;
		}
	
        /// <summary>
        /// `InitializeComponent` must run before the list handlers are attached, because it creates
        /// `transparencyList`. The factory receives `EvaluateCellReference` and the completion
        /// callback that chains the period-notes request.
        /// </summary>
        private void Initialize()
        {
            InitializeComponent();
            InitializeHelpModule();

            transparencyList.UriHandler += transparencyList_UriHandler;
            transparencyList.FormulaHandler += transparencyList_FormulaHandler;
			InitializeConfiguration();
            _dataTransparencyFactory = new DataTransparencyFactory(this, EvaluateCellReference, transparencyRequestManager_RequestCompleted);
            IntPtr handle = TransparencyList.Handle; // force evaluation of property to create HWND
            // Sends an OPEN metering event with a fresh id each time a tool is built.
            ToolMetering.SendBevoEvent("data-transparency", Guid.NewGuid(), true, "OPEN", "");
        }

		public TransparencyTool(IClient client, IntPtr owner, string toolID)
			: base(client, owner, toolID)
		{
			Initialize();
			_isSmartClient = false;
		}

		#endregion
		/// <summary>
		/// Expects `parameters[0]` to be the cell address, `[1]` the cookie and `[3]` a version
		/// text whose first run of digits is taken, e.g. "16.0" gives 16. Text with no digit makes
		/// `Convert.ToInt32("")` throw. The managers are rebuilt before `MakeRequest` uses them.
		/// </summary>
		public override void ActivateAction(string[] parameters)
		{
            initialExcelAddress = parameters[0];
			cookie = parameters[1];
			Match matcher = Regex.Match(parameters[3],
					@"(\d+)");
			excelVersion = Convert.ToInt32(matcher.Value);
			InitRequestManagers();
			base.ActivateAction(parameters);
			MakeRequest(initialExcelAddress);
		}

		/// <summary>
		/// Navigation-pane entry with an Excel instance owned by the caller. It rebuilds the
		/// managers first, like each other entry point.
		/// </summary>
		public void NpActivateAction(Microsoft.Office.Interop.Excel.Application excelApp, string cellAddress)
		{
			InitRequestManagers();
			NpMakeRequest(excelApp, cellAddress);
		}

		public void NpActivateAction(string formula, string fiscalPeriod, string value)
		{
			InitRequestManagers();
			NpMakeRequest(formula, fiscalPeriod, value);
		}

		public void NpActivateAction(string cellAddress)
		{
			InitRequestManagers();
			MakeRequest(cellAddress);
		}

		/// <summary>
		/// Disposing the old managers before asking the factory for new ones means repeated
		/// activations do not keep earlier managers alive. The list formatter and operand adapters
		/// are reset each time as well.
		/// </summary>
		private void InitRequestManagers()
		{
			if(transparencyRequestManager != null)
            {
				transparencyRequestManager.Dispose();
				transparencyRequestManager = null;
            }
			if(fieldDescriptionRequestManager != null)
            {
				fieldDescriptionRequestManager.Dispose();
				fieldDescriptionRequestManager = null;
            }
			if(periodNotesRequestManager != null)
            {
				periodNotesRequestManager.Dispose();
				periodNotesRequestManager = null;
            }
			transparencyRequestManager = _dataTransparencyFactory.GetRequestManager(RequestManagerType.TransparencyRequestManager);
			fieldDescriptionRequestManager = _dataTransparencyFactory.GetRequestManager(RequestManagerType.FieldDescriptionRequestManager);
			periodNotesRequestManager = _dataTransparencyFactory.GetRequestManager(RequestManagerType.PeriodNotesRequestManager);
			TransparencyDataBaseVerifier();
            transparencyList.Formatter = new TransparencyFormatterAdapter();
            transparencyList.FormulaOperands = new TransparencyFormulaOperandsAdapter();
		}

		/// <summary>
		/// Passed to the factory as a completion callback, so period notes are requested again with
		/// the same parameters once the transparency request completes.
		/// </summary>
		private void transparencyRequestManager_RequestCompleted(object sender, TransparencyCompletionRequestEventArg e)
        {
			periodNotesRequestManager.Request(e.RequestParams);
        }

		public void Render(string periodNotes)
		{
			textBoxPeriodNotes.Text = periodNotes; 
		}

        public void RenderDescription(string fieldDescription)
		{
			textBoxFieldDescription.Text = fieldDescription;
		}

        /// <summary>
        /// Sets the location of the transparency tool
        /// </summary>
        protected void Position()
        {
            RECT crect;
            GetWindowRect(_hwndOwner, out crect);
            this.Location = new Point(crect.Right, crect.Top);
        }

		/// <summary>
		/// Without the field file no formula's field can be resolved, so every request would end as
		/// not available; its absence is logged.
		/// </summary>
		private void TransparencyDataBaseVerifier()
		{
			if (!File.Exists(Path.Combine(_fundamentalDBpath, DATABASE_NAME)))
			{
				LOGGER.Warn("Transparency field file {0} not found in {1}", DATABASE_NAME, _fundamentalDBpath);
			}
		}

        /// <summary>
        /// The field `app` is set here rather than a local because `EvaluateCellReference` reads
        /// it. Formula and data are fetched only when the cell has a formula; otherwise `excelData`
        /// stays null and the cell counts as empty. Exceptions propagate to the caller, but the COM
        /// reference is always released.
        /// </summary>
        private void MakeRequest(string address)
		{
			try
			{
				app = ExcelInstance();
				ReportReaderExcel excelReportReader = new ReportReaderExcel(app, RETRY_LIMIT, RETRY_INTERVAL);

				string excelFormula = excelReportReader.ReadReport(new ExcelAddress(address, false));

				object[] excelData = null;
				if (!String.IsNullOrEmpty(excelFormula))
				{
					new CommandVBA(() =>
					{
						excelData = ExcelUtilVba.GetActiveCellFormulaAndData(app, address);
					}).ExecuteCommandRepeat(RETRY_LIMIT, RETRY_INTERVAL);
				}
				IRequestParams requestParams = _dataTransparencyFactory.GetRequestParams(address, excelData, excelReportReader);
				CallRequestManagers(requestParams, String.IsNullOrEmpty(excelFormula));
			}
			finally
			{
				ExcelUtil.Release(ref app);
			}
		}

		/// <summary>
		/// Unlike `MakeRequest`, this uses the caller's Excel instance without releasing it,
		/// escapes the address first, and logs failures instead of throwing.
		/// </summary>
		private void NpMakeRequest(Microsoft.Office.Interop.Excel.Application excelApp, string address)
        {
			try
			{
				app = excelApp;
				address = TransparencyRequestUtils.HandleEscapeCharacterInExcelAddress(address);
				ReportReaderExcel excelReportReader = new ReportReaderExcel(app, RETRY_LIMIT, RETRY_INTERVAL);
				string excelFormula = excelReportReader.ReadReport(new ExcelAddress(address, false));
				object[] excelData = null;
				if (!String.IsNullOrEmpty(excelFormula))
				{
					new CommandVBA(() =>
					{
						excelData = ExcelUtilVba.GetActiveCellFormulaAndData(app, address);
					}).ExecuteCommandRepeat(RETRY_LIMIT, RETRY_INTERVAL);
				}
				IRequestParams requestParams = _dataTransparencyFactory.GetRequestParams(address, excelData, excelReportReader);
				CallRequestManagers(requestParams, String.IsNullOrEmpty(excelFormula));
			}
			catch(Exception ex)
            {
				LOGGER.ErrorException("Failed to make transparency request for navigation task pane FA widget", ex);
            }
		}

		/// <summary>
		/// The transparency and field-description managers get the same parameters, while period
		/// notes go through the factory together with the empty-cell flag. A metering tail of the
		/// form "ticker|fieldId" is sent only when both parts are known.
		/// </summary>
		private void CallRequestManagers(IRequestParams requestParam, bool isCurrentCellEmpty)
        {
            transparencyRequestManager.Request(requestParam);
			fieldDescriptionRequestManager.Request(requestParam);
			_dataTransparencyFactory.RequestPeriodNotes(requestParam, isCurrentCellEmpty);
			if (requestParam.SecurityTyped != null && requestParam.FieldId != null)
			{
				ToolMetering.SendMeteringTail(new KeyValuePair<string, string>("dt_tool", requestParam.SecurityTyped.Ticker + "|" + requestParam.FieldId));
			}
		}

		/// <summary>
		/// The culture's list separator is replaced with commas before parsing; under a ";"
		/// separator, "F(A;B)" becomes "F(A,B)". No cell is read here, so the cell is never treated
		/// as empty.
		/// </summary>
		private void NpMakeRequest(string formula, string fiscalPeriod, string value)
		{
			try
			{
				formula = formula.Replace(CultureInfo.CurrentCulture.TextInfo.ListSeparator, ",");
				IRequestParams requestParams = _dataTransparencyFactory.GetRequestParams(formula, fiscalPeriod, value);
				CallRequestManagers(requestParams, false);
			}
			catch(Exception ex)
            {
				LOGGER.ErrorException("Failed to make transparency request for navigation task pane FA widget", ex);
            }
		}
		
		/// <summary>
		/// Evaluates a named range in Excel, retrying the COM call. A string result is kept, a
		/// `DateTime` result is converted to text, and anything else or any exception gives an
		/// empty string.
		/// </summary>
		private string EvaluateCellReference(string book, string sheet, string namedRange, bool asDate = false)
		{   
			string evaluate;
			try
			{
				evaluate = null;
				new CommandVBA(() =>
				{
					object result = ExcelUtilVba.Evaluate(app, book, sheet, namedRange);
					evaluate = result as string;
					if (evaluate == null && result is DateTime)
					{
						evaluate = result.ToString();
					}
				}).ExecuteCommandRepeat(50, 100);

				if (evaluate == null)
				{
					evaluate = string.Empty;
				}
                else if (asDate)
                {
                    string blendingTail;
                    evaluate = FundamentalParametersAdapter.TrimBlendingTail(evaluate, out blendingTail);
                    DateTime outDate;
                    if (!DateTime.TryParse(evaluate, out outDate))
                    {
                        double doubleDate;
                        if (Double.TryParse(evaluate, out doubleDate))
                        {
                            string myDate = null;
                            new CommandVBA(() =>
                            {
                                myDate = ExcelUtilVba.ConvertToDate(app, doubleDate) as string;
                            }).ExecuteCommandRepeat(50, 100);
                            if (myDate != null)
                            {
                                evaluate = myDate;
                            }
                        }
                    }
                    else
                    {
                        evaluate = outDate.ToString("yyyyMMdd") + blendingTail;
                    }
                }
			}
			catch
            {
				evaluate = string.Empty;
            }

			return evaluate;
		}

		private void transparencyList_FormulaHandler(object sender, TransparencyList.FormulaEventArgs e)
		{
			labelAlgorithm.Text = e.Formula;
		}

		/// <summary>
		/// Looks Excel up by cookie; on a COM failure it falls back to whatever `Excel.Application`
		/// is currently active.
		/// </summary>
		private Microsoft.Office.Interop.Excel.Application ExcelInstance()
		{
			try
			{
				return (Microsoft.Office.Interop.Excel.Application)RunningTableUtil.GetObject(this.cookie);
            }
			catch (COMException ex)
			{
				LOGGER.WarnException(
					string.Format("Excel instance for transparency tool not found: {0}, falling back to active Excel.Application", this.cookie), 
					ex);
				return (Microsoft.Office.Interop.Excel.Application)System.Runtime.InteropServices.Marshal.GetActiveObject("Excel.Application");
			}
		}

		private void TransparencyTool_Load(object sender, EventArgs e)
		{
			// Smart-client hosts skip task-pane attachment, so taskpaneWinLocator,
			// containerController and the LocationChanged handler are never set up there.
			if (!_isSmartClient)
			{
				DoTaskPaneAttachment();
				originalLocation = Location;
			}
		}

		/// <summary>
		/// Subscribed only after attachment is ready. When unlocked, any move stops
		/// scroll-following. The first move after a tile click comes from the tool itself and is
		/// ignored once; any later move is taken as the user's own, leaves tiling mode and rechecks
		/// whether tiling is allowed.
		/// </summary>
		private void TransparencyTool_LocationChanged(object sender, EventArgs e)
		{
			if (locationLocker)
			{
				Location = originalLocation;
			}
			else
			{
				EventsUnregistration();
				if (isTilingSender)
				{
					isTilingSender = false;
				}
				else
				{
					if (isInTilingMode)
					{
						isInTilingMode = false;
						toolTipTiling.SetToolTip(buttonTiling, "Untile");
					}
					DoTilingValidation();
				}
			}
		}

		private void TransparencyTool_HelpButtonClicked(object sender, CancelEventArgs e)
		{
			BofaddinImports.OFCUI_ShowHelp(this.helpKeyword);
			// Cancelling stops the default WinForms help handling after the tool's own help is
			// shown.
			e.Cancel = true;
        }

		private void InitializeHelpModule()
        {
			helpKeyword = helpProvider.GetHelpKeyword(this);
        }

		/// <summary>
		/// Toggles between tiled and untiled. Tiling unlocks the window, marks the coming move as
		/// self-caused and stops scroll-following.
		/// </summary>
		private void buttonTiling_Click(object sender, EventArgs e)
		{
			if (!isTiled)
			{
				isTiled = true;
				toolTipTiling.SetToolTip(buttonTiling, "Untile");
				isInTilingMode = true;
				isTilingSender = true;
				locationLocker = false;
				taskpaneWinLocator.DoTiling();
				EventsUnregistration();
				buttonTiling.Image = Transparency.Properties.Resources._16x16_unlock;
				buttonTiling.FlatAppearance.BorderSize = 0;
			}
			else
			{
				isTiled = false;
				toolTipTiling.SetToolTip(buttonTiling, "Auto Tile");
				isInTilingMode = false;
				taskpaneWinLocator.DoUnTiling();
				// Back in its place over Excel: locked there again, and following the selection.
				originalLocation = Location;
				locationLocker = true;
				containerController.OnScrollingRequired += containerController_OnScrollingRequired;
				buttonTiling.Image = Transparency.Properties.Resources._16x16_lock;
				buttonTiling.FlatAppearance.BorderSize = 0;
			}
		}

		private void DoTilingValidation()
		{
			if (taskpaneWinLocator.DoTilingValidation())
			{
				buttonTiling.Enabled = true;
			}
			else
			{
				buttonTiling.Enabled = false;
			}
		}

		/// <summary>
		/// The ready handler is attached before attachment starts, so the event cannot be missed.
		/// The controller is created afterwards so it gets the locator's `ScrollbarNavigator`.
		/// </summary>
		private void DoTaskPaneAttachment()
		{
			taskpaneWinLocator = new TaskpaneWindowLocator(this.excelVersion, _hwndOwner, Handle, Size, Height, Width);
			taskpaneWinLocator.OnWinAttachmentReady += new TaskpaneWindowLocator.AttachmentEventHandler(taskpaneWinLocator_OnWinAttachmentReady);
			taskpaneWinLocator.DoTaskPaneAttachment();
			InitController();
		}

		private void InitController()
		{
			containerController = new TransparencyToolController(cookie, Location, Size, taskpaneWinLocator.ScrollbarNavigator);
			containerController.OnScrollingRequired += containerController_OnScrollingRequired;
		}

		/// <summary>
		/// Removing a handler that is not attached does nothing, so calling this twice is harmless.
		/// </summary>
		private void EventsUnregistration()
		{
			containerController.OnScrollingRequired -= containerController_OnScrollingRequired;
			
		}

		private void InitializeConfiguration()
		{
			// The field file is looked for in the folder holding this assembly's module.
			_fundamentalDBpath = Path.GetDirectoryName(MethodInfo.GetCurrentMethod().DeclaringType.Module.FullyQualifiedName);
		}

		/// <summary>
		/// Scrolls right once per requested move; `scrollbarNavigator` exists only after the
		/// attachment-ready event.
		/// </summary>
		private void containerController_OnScrollingRequired(object sender, ControllerNavigationEventArgs e)
		{
			for (int i = 0; i < e.NumberOfMoves; i++)
			{
				scrollbarNavigator.ScrollRight();
			}
		}

		/// <summary>
		/// Applies the locator's size and position and unlocks the window if its bottom would pass
		/// the virtual screen height. With a height of 1080, Y=900 and a window height of 300, 180
		/// &lt; 300 so the window is unlocked. `LocationChanged` is attached last, so the moves
		/// made here do not trigger it.
		/// </summary>
		private void  taskpaneWinLocator_OnWinAttachmentReady(object sender, AttachmentEventArgs e)
		{
	
			Size = e.Size;
			Location = e.Location;

			if ((Win32ApiImports.GetSystemMetrics(SM_CYVIRTUALSCREEN) - Location.Y) < Size.Height)
			{
				locationLocker = false;
			}

			if (!e.LocatorSucceeded)
			{
				locationLocker = false;
				LOGGER.Warn("Failed to locate the Data Transparency UI as an out proc task pane");
			}

			scrollbarNavigator = new ScrollbarNavigator(taskpaneWinLocator.ScrollbarParent, taskpaneWinLocator.HscrollbarHandle);
			this.LocationChanged += new EventHandler(TransparencyTool_LocationChanged);
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			if (OnCloseButtonClicked != null)
				OnCloseButtonClicked(this, new EventArgs());
		}

        /// <summary>
        /// After the modal report closes, a collect, a wait for finalizers and a second collect
        /// reclaim objects that were freed by running finalizers.
        /// </summary>
        private static void transparencyList_UriHandler(object sender, TransparencyList.UriEventArgs e)
        {
            TransparencyReport report = new TransparencyReport();     
            report.Document = e.Address;
            report.ShowDialog();
            report.Dispose();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

        }

		private void buttonHelp_Click(object sender, EventArgs e)
        {
			BofaddinImports.OFCUI_ShowHelp(this.helpKeyword);
        }
		#region ICLRTool Members
		/// <summary>
		/// `parameters[0]` names the event, `[1]` is the sheet or address and `[2]` the last
		/// visible column; unknown names are ignored. This needs `containerController`, which
		/// `Load` creates only for non-smart-client hosts, and any exception is logged.
		/// </summary>
		public override void AsyncInvokeAction(IAsyncInvokeReturn callback, string[] parameters)
		{
			try
			{
				switch (parameters[0])
				{
					case "SheetDeactivate":
						containerController.LastVisibleColumn = Convert.ToInt32(parameters[2]);
						containerController.SheetDeactivate(parameters[1]);
						break;
					case "ExcelSelectedRangeAddress":
						containerController.LastVisibleColumn = Convert.ToInt32(parameters[2]);
						containerController.SheetSelectionChange(parameters[1]);
						labelAlgorithm.Text = string.Empty;
						this.MakeRequest(parameters[1]);
						break;
				}
			}
			catch (Exception ex)
			{
				LOGGER.WarnException("Exception during transparency async invoke", ex);
			}
		}
		#endregion

		#region Public Properties
        /// <summary>
        /// Shows or hides the tiling button
        /// </summary>
        public bool ButtonTilingVisibility
		{
			get
			{
				return this.buttonTiling.Visible;
			}
			set
			{
				this.buttonTiling.Visible = value;
			}
		}

		/// <summary>
		/// The tiling button is always hidden. Close is shown only in the navigation pane, and the
		/// logo only outside it.
		/// </summary>
		public void SetNavPaneUIVisibility(bool isNavPaneContext)
        {
			buttonTiling.Visible = false;
			buttonClose.Visible = isNavPaneContext;
			buttonHelp.Visible = true;
            pictureBoxLogo.Visible = !isNavPaneContext;
		}

        /// <summary>
        /// Access to the main panel
        /// </summary>
        public Panel MainPanel
        {
            get
            {
                return this.panelMain;
            }
        }

        public string Cookie
        {
            get
            {
                return this.cookie;
            }
            set
            {
                this.cookie = value;
            }
        }

        public TransparencyList TransparencyList
        {
			get 
			{
				return this.transparencyList;
			}
        }
		#endregion

		#region UI Editor Code
		private IContainer components;
		private Panel panelMain;
		private System.Windows.Forms.Label labelLink;
		private HelpProvider helpProvider;
		private System.Windows.Forms.Label labelComposite;
		private System.Windows.Forms.Label labelPeriodNotes;
		private System.Windows.Forms.Label labelFieldDescriptions;
		private TextBox textBoxPeriodNotes;
		private System.Windows.Forms.Label labelFormula;
		private System.Windows.Forms.Label labelAlgorithm;
		private Button buttonTiling;
		private TextBox textBoxFieldDescription;
		private TransparencyList transparencyList;
		private ToolTip toolTipTiling;
		private Button buttonHelp;
		private Button buttonClose;
		private PictureBox pictureBoxLogo;

		/// <summary>
		/// Besides the designer components, this also disposes the three request managers.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			if (disposing)
			{
				transparencyRequestManager?.Dispose();
				fieldDescriptionRequestManager?.Dispose();
				periodNotesRequestManager?.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TransparencyTool));
			this.panelMain = new System.Windows.Forms.Panel();
			this.labelComposite = new System.Windows.Forms.Label();
			this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
			this.buttonClose = new System.Windows.Forms.Button();
			this.buttonHelp = new System.Windows.Forms.Button();
			this.labelFieldDescriptions = new System.Windows.Forms.Label();
			this.textBoxPeriodNotes = new System.Windows.Forms.TextBox();
			this.labelFormula = new System.Windows.Forms.Label();
			this.labelAlgorithm = new System.Windows.Forms.Label();
			this.buttonTiling = new System.Windows.Forms.Button();
			this.textBoxFieldDescription = new System.Windows.Forms.TextBox();
			this.transparencyList = new Transparency.TransparencyList();
			this.labelPeriodNotes = new System.Windows.Forms.Label();
			this.labelLink = new System.Windows.Forms.Label();
			this.toolTipTiling = new System.Windows.Forms.ToolTip(this.components);
			this.helpProvider = new System.Windows.Forms.HelpProvider();
			this.panelMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
			this.SuspendLayout();
			// 
			// panelMain
			// 
			resources.ApplyResources(this.panelMain, "panelMain");
			this.panelMain.BackColor = System.Drawing.Color.Transparent;
			this.panelMain.Controls.Add(this.labelComposite);
			this.panelMain.Controls.Add(this.pictureBoxLogo);
			this.panelMain.Controls.Add(this.buttonClose);
			this.panelMain.Controls.Add(this.buttonHelp);
			this.panelMain.Controls.Add(this.labelFieldDescriptions);
			this.panelMain.Controls.Add(this.textBoxPeriodNotes);
			this.panelMain.Controls.Add(this.labelFormula);
			this.panelMain.Controls.Add(this.labelAlgorithm);
			this.panelMain.Controls.Add(this.buttonTiling);
			this.panelMain.Controls.Add(this.textBoxFieldDescription);
			this.panelMain.Controls.Add(this.transparencyList);
			this.panelMain.Controls.Add(this.labelPeriodNotes);
			this.panelMain.Controls.Add(this.labelLink);
			this.panelMain.Name = "panelMain";
			this.helpProvider.SetShowHelp(this.panelMain, ((bool)(resources.GetObject("panelMain.ShowHelp"))));
			// 
			// labelComposite
			// 
			resources.ApplyResources(this.labelComposite, "labelComposite");
			this.labelComposite.BackColor = System.Drawing.Color.Transparent;
			this.labelComposite.ForeColor = System.Drawing.Color.Green;
			this.labelComposite.Name = "labelComposite";
			this.helpProvider.SetShowHelp(this.labelComposite, ((bool)(resources.GetObject("labelComposite.ShowHelp"))));
			// 
			// pictureBoxLogo
			// 
			resources.ApplyResources(this.pictureBoxLogo, "pictureBoxLogo");
			this.pictureBoxLogo.Image = Transparency.Properties.Resources.fentatra_whtlogo;
			this.pictureBoxLogo.Name = "pictureBoxLogo";
			this.helpProvider.SetShowHelp(this.pictureBoxLogo, ((bool)(resources.GetObject("pictureBoxLogo.ShowHelp"))));
			this.pictureBoxLogo.TabStop = false;
			// 
			// buttonClose
			// 
			resources.ApplyResources(this.buttonClose, "buttonClose");
			this.buttonClose.Name = "buttonClose";
			this.helpProvider.SetShowHelp(this.buttonClose, ((bool)(resources.GetObject("buttonClose.ShowHelp"))));
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// buttonHelp
			// 
			resources.ApplyResources(this.buttonHelp, "buttonHelp");
			this.buttonHelp.BackColor = System.Drawing.Color.Transparent;
			this.buttonHelp.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
			this.buttonHelp.FlatAppearance.BorderSize = 0;
			this.buttonHelp.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
			this.buttonHelp.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
			this.buttonHelp.ForeColor = System.Drawing.Color.Transparent;
			this.buttonHelp.Name = "buttonHelp";
			this.helpProvider.SetShowHelp(this.buttonHelp, ((bool)(resources.GetObject("buttonHelp.ShowHelp"))));
			this.buttonHelp.UseVisualStyleBackColor = true;
			this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
			// 
			// labelFieldDescriptions
			// 
			resources.ApplyResources(this.labelFieldDescriptions, "labelFieldDescriptions");
			this.labelFieldDescriptions.BackColor = System.Drawing.Color.Transparent;
			this.labelFieldDescriptions.Name = "labelFieldDescriptions";
			this.helpProvider.SetShowHelp(this.labelFieldDescriptions, ((bool)(resources.GetObject("labelFieldDescriptions.ShowHelp"))));
			// 
			// textBoxPeriodNotes
			// 
			resources.ApplyResources(this.textBoxPeriodNotes, "textBoxPeriodNotes");
			this.textBoxPeriodNotes.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textBoxPeriodNotes.Name = "textBoxPeriodNotes";
			this.textBoxPeriodNotes.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.textBoxPeriodNotes, ((bool)(resources.GetObject("textBoxPeriodNotes.ShowHelp"))));
			// 
			// labelFormula
			// 
			resources.ApplyResources(this.labelFormula, "labelFormula");
			this.labelFormula.BackColor = System.Drawing.Color.Transparent;
			this.labelFormula.Name = "labelFormula";
			this.helpProvider.SetShowHelp(this.labelFormula, ((bool)(resources.GetObject("labelFormula.ShowHelp"))));
			// 
			// labelAlgorithm
			// 
			resources.ApplyResources(this.labelAlgorithm, "labelAlgorithm");
			this.labelAlgorithm.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.labelAlgorithm.Name = "labelAlgorithm";
			this.helpProvider.SetShowHelp(this.labelAlgorithm, ((bool)(resources.GetObject("labelAlgorithm.ShowHelp"))));
			// 
			// buttonTiling
			// 
			this.buttonTiling.BackColor = System.Drawing.Color.Transparent;
			this.buttonTiling.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
			this.buttonTiling.FlatAppearance.BorderSize = 0;
			this.buttonTiling.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
			this.buttonTiling.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.buttonTiling, "buttonTiling");
			this.buttonTiling.ForeColor = System.Drawing.Color.Transparent;
			this.buttonTiling.Name = "buttonTiling";
			this.helpProvider.SetShowHelp(this.buttonTiling, ((bool)(resources.GetObject("buttonTiling.ShowHelp"))));
			this.buttonTiling.UseVisualStyleBackColor = true;
			this.buttonTiling.Click += new System.EventHandler(this.buttonTiling_Click);
			// 
			// textBoxFieldDescription
			// 
			resources.ApplyResources(this.textBoxFieldDescription, "textBoxFieldDescription");
			this.textBoxFieldDescription.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textBoxFieldDescription.Name = "textBoxFieldDescription";
			this.textBoxFieldDescription.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.textBoxFieldDescription, ((bool)(resources.GetObject("textBoxFieldDescription.ShowHelp"))));
			// 
			// transparencyList
			// 
			resources.ApplyResources(this.transparencyList, "transparencyList");
			this.transparencyList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.transparencyList.Formatter = null;
			this.transparencyList.FormulaOperands = null;
			this.transparencyList.Name = "transparencyList";
			this.helpProvider.SetShowHelp(this.transparencyList, ((bool)(resources.GetObject("transparencyList.ShowHelp"))));
			// 
			// labelPeriodNotes
			// 
			resources.ApplyResources(this.labelPeriodNotes, "labelPeriodNotes");
			this.labelPeriodNotes.BackColor = System.Drawing.Color.Transparent;
			this.labelPeriodNotes.Name = "labelPeriodNotes";
			this.helpProvider.SetShowHelp(this.labelPeriodNotes, ((bool)(resources.GetObject("labelPeriodNotes.ShowHelp"))));
			// 
			// labelLink
			// 
			resources.ApplyResources(this.labelLink, "labelLink");
			this.labelLink.BackColor = System.Drawing.Color.Transparent;
			this.labelLink.ForeColor = System.Drawing.Color.Blue;
			this.labelLink.Name = "labelLink";
			this.helpProvider.SetShowHelp(this.labelLink, ((bool)(resources.GetObject("labelLink.ShowHelp"))));
			// 
			// TransparencyTool
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = global::Talrotro.OfficeTools.Transparency.Properties.Resources.bb_excel_panel_background;
			this.Controls.Add(this.panelMain);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.Name = "TransparencyTool";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.TransparencyTool_HelpButtonClicked);
			this.Load += new System.EventHandler(this.TransparencyTool_Load);
			this.panelMain.ResumeLayout(false);
			this.panelMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion
	}
}

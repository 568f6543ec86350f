/*
 * A user control that shows one view at a time inside a host window, either a Windows Forms
 * control added directly or a WPF element wrapped in an ElementHost. The host is resolved from the
 * container by the panel name a subclass passes in. The control registers itself in the active
 * collection and leaves it when a host form closes. Activating a view deactivates the previous
 * one, restores the stored size and location for the new view's title, adds this control to the
 * host and shows it owned by the Office window. Hiding or deactivating stores size and location
 * again under the current user's registry hive.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ApiV3DataAdaptor.Metering;
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
using Talrotro.OfficeTools.Infrastructure.Hosts.Contracts;
using Talrotro.OfficeTools.Infrastructure.Services.Contracts;
using Talrotro.OfficeTools.Infrastructure.UI.Contracts;
using Talrotro.Util;
using Control = System.Windows.Forms.Control;
using IWin32Window = System.Windows.Forms.IWin32Window;
using Size = System.Drawing.Size;
using Point = System.Drawing.Point;

namespace Talrotro.OfficeTools.Infrastructure.UI.Types.Views
{
    public class ViewContainerBase : UserControl, IViewContainer
    {
        private IEventService _eventService;

        /// <summary>
        /// Needs an Excel, PowerPoint or Word component in the context's container, because its
        /// OfficeHandle is read at the end.
        /// </summary>
        public ViewContainerBase(IContainer container, string panelName)
        {
            _container = container;
            _panelName = panelName;
         
            _elementHost = new ElementHost
            {
                Dock = DockStyle.Fill,
                BackColorTransparent = true
            };
            
            _activeCollection = container.Resolve<IActiveViewContainerCollection>();
            // Registration happens before the host is resolved, so the collection holds this
            // control even if that resolve throws.
            _activeCollection.Add(this);
            _viewContainerForm = (Control)container.Resolve<object>(panelName);
            _eventService = container.Resolve<IEventService>();
            if (_viewContainerForm is System.Windows.Forms.Form form)
            {
                // Only a host that is a Form removes this control from the collection on close;
                // other host controls leave it registered.
                form.Closed += (s, e) => _activeCollection.Remove(this);
            }

            Dock = DockStyle.Fill;
            BackColor = Color.Transparent;

            var context = container.Resolve<IApplicationContext>();
            Office.Contracts.IOfficeComponent officeComponent = null;
            // Excel is tried first, then PowerPoint, then Word; the first one found supplies the
            // window handle used as owner.
            if (context.Container.TryResolve<Office.Contracts.IExcelComponent>() != null)
            {
                officeComponent = context.Container.TryResolve<Office.Contracts.IExcelComponent>();
            }
            else if (context.Container.TryResolve<Office.Contracts.IPowerPointComponent>() != null)
            {
                officeComponent = context.Container.TryResolve<Office.Contracts.IPowerPointComponent>();
            }
            else if (context.Container.TryResolve<Office.Contracts.IWordComponent>() != null)
            {
                officeComponent = context.Container.TryResolve<Office.Contracts.IWordComponent>();
            }
            
            _isInProcess = context.IsInProcess;
            _appHandle = officeComponent.OfficeHandle;
        }

        public string ViewId
        {
            get { return _viewID; }
        }

        public virtual void ActivateView(string viewID)
        {
            // In-process, the host is resolved again on each activation rather than reusing the
            // one from construction.
            if (_isInProcess)
            {
                _viewContainerForm = (Control)_container.Resolve<object>(_panelName);
            }

            if (string.IsNullOrEmpty(viewID))
                throw new ArgumentNullException("viewID");

            // The id is stored even when no view matches it, and DeactivateView clears it again.
            _viewID = viewID;
            var matchingView = _container.TryResolve<IView>(viewID);

            // An unknown id is ignored without an error, and the current view stays as it was.
            if (matchingView == null)
                return;

            ActivateView(matchingView);
        }

        /// <summary>
        /// Only the current view can be hidden. The view stays attached, so activating it again
        /// only shows the host.
        /// </summary>
        public virtual void Hide(IView view)
        {
            if (!ReferenceEquals(view, _currentView))
                return;
            if (_currentView != null)
            {
                SaveSizeAndPosition(_currentView.Title);
            }
            _viewContainerForm.Hide();
        }

        public virtual void ActivateView(IView view)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            var form = _viewContainerForm as System.Windows.Forms.Form;
            // Re-activating the current view only shows the host again. It skips metering and does
            // not restore the stored size or move the view.
            if (ReferenceEquals(view, _currentView))
            {
                if (form == null)
                {
                    _viewContainerForm.Show();
                }
                else
                {
                    // WindowHandleAdapter makes the Office window the owner of the shown form.
                    form.Show(new WindowHandleAdapter(_appHandle));
                }

                return;
            }

            // Every activation of a new view is metered by its title, except one specific title.
            if (view.Title != "Talrotro Smart Trace")
            {
                ToolMetering.MeterPowerToolsFeature(view.Title);
            }

            // Saves the previous view's size and location under its own title before the new title
            // is set.
            DeactivateView();
            _currentView = view;
            _viewContainerForm.Text = view.Title ;

            Size sz;
            Point pt;
            // Size and location are applied only when both are stored; a view shown for the first
            // time keeps the host's current bounds.
            if (RetriveSizeAndPosition(view.Title, out sz, out pt))
            {
                _viewContainerForm.Size = sz;
                _viewContainerForm.Location = pt;
            }
            // A view that is neither a Control nor a UIElement adds nothing, but the host is still
            // shown.
            if (_currentView is Control)
            {
                var ctrl = _currentView as Control;
                ctrl.Dock = DockStyle.Fill;
                Controls.Add(ctrl);
            }
            else if (_currentView is System.Windows.UIElement)
            {
                _elementHost.Child = _currentView as System.Windows.UIElement;
                Controls.Add(_elementHost);
            }

            // Published even when the host is the dialog, so an open pane form also reapplies its
            // owner.
            _eventService.PublishEvent("SetOwner", "PaneViewContainer", "");
            if (_isInProcess)
            {
                // In-process, any controls left in the host from an earlier container are cleared
                // before this one is added.
                _viewContainerForm.Controls.Clear();
            }
            
            _viewContainerForm.Controls.Add(this);
            if (form == null)
            {
                _viewContainerForm.Show();
            }
            else
            {
                form.Show(new WindowHandleAdapter(_appHandle));
            }
            
        }

        public virtual void DeactivateView(IView view)
        {
            if (!ReferenceEquals(view, _currentView))
                return;

            DeactivateView();            
        }

        /// <summary>
        /// The host is hidden and this control detached even when no view is current; only the view
        /// cleanup is skipped.
        /// </summary>
        protected virtual void DeactivateView()
        {
            if (_currentView != null)
            {
                SaveSizeAndPosition(_currentView.Title);
            }
            _viewContainerForm.Hide();            
            _viewContainerForm.Controls.Remove(this);

            if (_currentView == null)
                return;
            
            var ctrl = _currentView as Control;
            if (ctrl != null)
            {
                Controls.Remove(ctrl);
            }
            else
            {
                // An exception while clearing the child is ignored so the ElementHost is still
                // removed and the state reset.
                try
                {
                    _elementHost.Child = null;
                }
                catch { }
                Controls.Remove(_elementHost);
            }

            _currentView = null;
            _viewID = null;
        }

        public IView ActiveView
        {
            get { return _currentView; }
        }

        /// <summary>
        /// False for null, for any view other than the current one, and while the host is hidden.
        /// </summary>
        public bool IsVisible(IView view)
        {
            return view != null && ReferenceEquals(view, ActiveView) && _viewContainerForm.Visible;
        }

        #region Private

        /// <summary>
        /// The key is the view title, so views with the same title share one stored size and
        /// location.
        /// </summary>
        private void SaveSizeAndPosition(string key)
        {
            SetHkmSize(_viewContainerForm.Size, key);
            SetHkmLocation(_viewContainerForm.Location, key);          
        }


        /// <summary>
        /// Both values must be stored. For example, a stored size without a location returns false,
        /// with sz and pt left at their defaults.
        /// </summary>
        private static bool RetriveSizeAndPosition(string key, out Size sz, out Point pt)
        {
            sz = new Size();
            pt = new Point();
            try
            {
                Size hkmSize = GetHkmSize(key);
                if (hkmSize.Width == Int32.MinValue || hkmSize.Height == Int32.MinValue)
                {
                    return false;
                }
                Point hkmPoint = GetHkmLocation(key);
                if (hkmPoint.X == Int32.MinValue || hkmPoint.Y == Int32.MinValue)
                {
                    return false;
                }
                sz = hkmSize;
                pt = hkmPoint;
                return true;
            }
            catch (Exception)
            { }
            return false;
        }


        #region HKM persistence

        /// <summary>
        /// Failures are ignored, so a size that cannot be written is simply lost.
        /// </summary>
        public static void SetHkmSize(Size sz, string keyStr)
        {
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                // Stored under HKCU\Software\Talrotro L.P.\<title> as the string value "Size", for
                // example "284,612".
                key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(HkmSettingsPath + keyStr);
                if (key != null)
                {
                    key.SetValue(SizeKey, SizeToString(sz));
                }
            }
            catch (Exception)
            {}
            finally
            {
                if (key != null)
                    key.Close();
            }
        }

        /// <summary>
        /// Opening with CreateSubKey means a read creates the key for the title if it is missing. A
        /// missing or empty value, or an error, gives Int32.MinValue for both parts.
        /// </summary>
        public static Size GetHkmSize(string keyStr)
        {
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(HkmSettingsPath + keyStr);
                if (key != null)
                {
                    var valueStr = key.GetValue(SizeKey) as string;
                    if (!String.IsNullOrEmpty(valueStr))
                    {
                        return ParseSize(valueStr);
                    }
                }
            }
            catch (Exception)
            { }
            finally
            {
                if (key != null)
                    key.Close();
            }
            return new Size(Int32.MinValue, Int32.MinValue);
        }

        public static void SetHkmLocation(Point pt, string keyStr)
        {
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(HkmSettingsPath + keyStr);
                if (key != null)
                {
                    key.SetValue(LocationKey, PointToString(pt));
                }
            }
            catch (Exception)
            { }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }

        /// <summary>
        /// OpenSubKey returns null for a missing key, which leads to the Int32.MinValue marker
        /// without creating anything.
        /// </summary>
        public static Point GetHkmLocation(string keyStr)
        {
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(HkmSettingsPath + keyStr);
                if (key != null)
                {
                    var valueStr = key.GetValue(LocationKey) as string;
                    if (!String.IsNullOrEmpty(valueStr))
                    {
                        return ParsePoint(valueStr);
                    }
                }
            }
            catch (Exception)
            { }
            finally
            {
                if (key != null)
                    key.Close();
            }
            return new Point(Int32.MinValue, Int32.MinValue);
        }
        #endregion


        #region Parsers
        /// <summary>
        /// Each double is cast to int, which drops the fraction toward zero, so "12.7,3" gives (12,
        /// 3). A pair that fails to parse leaves (0, 0).
        /// </summary>
        private static Point ParsePoint(string s)
        {
            Point result = new Point();
            double x, y;
            if (ExtractPair(s, out x, out y))
            {
                result.X = (int)x;
                result.Y = (int)y;
            }
            return result;
        }

        private static Size ParseSize(string s)
        {
            Size result = new Size();
            double x, y;
            if (ExtractPair(s, out x, out y))
            {
                result.Width = (int)x;
                result.Height = (int)y;
            }
            return result;
        }

        /// <summary>
        /// Needs exactly one comma: "1,2,3" splits into three tokens and fails. Both halves must
        /// also yield a number.
        /// </summary>
        private static bool ExtractPair(string s, out double p1, out double p2)
        {
            p1 = 0;
            p2 = 0;
            var tokens = s.Split(new[] { ',' });
            if (tokens.Length == 2)
            {
                p1 = ExtricateNumber(tokens[0]);
                p2 = ExtricateNumber(tokens[1]);
                if (p1 != Double.MinValue && p2 != Double.MinValue)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Skips leading non-digits, then reads digits and dots up to the first other character. "
        /// 12.5px" gives 12.5, while "1.2.3" has two dots and gives Double.MinValue. A minus sign
        /// just before the digits makes the number negative, so "-8" gives -8.
        /// </summary>
        private static double ExtricateNumber(string s)
        {
            double result = double.MinValue;
            int i = 0;
            while (i < s.Length && !char.IsDigit(s[i])) ++i;
            // The minus counts only when it comes right before the first digit, so "x-5" gives -5
            // but "- 5" gives 5.
            bool negative = i > 0 && s[i - 1] == '-';
            // A string with no digit leaves the result at Double.MinValue, which ExtractPair
            // treats as a failure.
            if (i < s.Length)
            {
                int dots = 0;
                var sb = new System.Text.StringBuilder();
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
                {
                    if (s[i] == '.') ++dots;
                    sb.Append(s[i]);
                    ++i;
                }
                double val;
                if (sb.Length > 0 && dots <= 1 && double.TryParse(sb.ToString(), out val)) result = negative ? -val : val;
            }
            return result;
        }
        /// <summary>
        /// Negative coordinates are written with a minus sign, for example "-8,-30", which
        /// ExtricateNumber reads back as negative.
        /// </summary>
        private static string PointToString(Point pt)
        {
            return String.Format("{0},{1}", pt.X, pt.Y);
        }

        private static string SizeToString(Size sz)
        {
            return String.Format("{0},{1}", sz.Width, sz.Height);
        }
        #endregion
        #endregion

        /// <summary>
        /// Fixed at construction from the application context; it decides whether the host is
        /// resolved again and cleared on activation.
        /// </summary>
        protected readonly bool _isInProcess;
        protected IView _currentView;
        protected string _viewID;

        protected readonly IContainer _container;
        protected readonly ElementHost _elementHost;
        /// <summary>
        /// The host window, either a Form, which is shown owned by the Office window, or any other
        /// control, which is shown plainly.
        /// </summary>
        protected Control _viewContainerForm;
        protected IActiveViewContainerCollection _activeCollection;

        private string _panelName;
        /// <summary>
        /// Office window handle used as owner whenever a host form is shown.
        /// </summary>
        private IntPtr _appHandle = IntPtr.Zero;
        
        /// <summary>
        /// Ends with a backslash so the view title can be appended directly as the subkey name.
        /// </summary>
        private const string HkmSettingsPath = @"Software\Talrotro L.P.\";
        private const string LocationKey = "Location";
        private const string SizeKey = "Size";
    }
}

/*
 * Shows standard WPF message boxes above other windows by first opening an invisible helper window
 * and passing it to MessageBox.Show as the owner. Every Show overload follows the same order.
 * InitializeWindow closes any earlier helper and creates and shows a new one, then the modal
 * MessageBox.Show call blocks, then Close removes the helper and the user's result is returned.
 * The helper and the element it tracks live in two fields shared by all members, so one instance
 * handles one box at a time.
 */
using Talrotro.OfficeTools.Infrastructure.Common.Extensions;
using System;
using System.Reflection;
using System.Windows;

namespace Talrotro.OfficeTools.Infrastructure.UI.Controls
{
    /// <summary>http://bit.ly/YfRFlc</summary> 
    public class CloseMessageBox
    {
        /// <summary>
        /// Current helper window; null when no box is showing, which turns Close into a no-op.
        /// </summary>
        private Window _window;
        /// <summary>
        /// Element from the last Show call with an owner, kept so Close can detach the Unloaded
        /// handler from it.
        /// </summary>
        private FrameworkElement _owner;

        /// <summary>
        /// The argument, the blocking MessageBox.Show call, is evaluated first, so the helper stays
        /// open until the user answers and is closed only then.
        /// </summary>
        private MessageBoxResult Close(MessageBoxResult result)
        {
            Close(); 
            return result;
        }

        /// <summary>
        /// Closing a leftover helper first means a new Show never leaves an old window or an old
        /// Unloaded subscription behind.
        /// </summary>
        private void InitializeWindow(FrameworkElement owner, string caption)
        {
            Close();
            _owner = owner;
            // The element itself when it is a Window, else the window hosting it, else null when
            // there is no owner or it is not in a window.
            Window window = owner as Window ?? (owner != null ? Window.GetWindow(owner) : null);
            // Zero size and no border keep the helper invisible, and Topmost lifts it above other
            // windows, taking the box it owns with it. With no caption the title falls back to a
            // fixed text.
            _window = new Window()
            {
                Owner = window,
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Height = 0,
                Width = 0,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                Title = caption ?? "Message Box"
            };
            if (owner != null)
            {
                // With no window to centre on, the helper is placed at the owner's centre on
                // screen. PointToScreen throws when the element is not shown; that error is
                // logged and the default position kept.
                if (window == null) {
                    try {
                        Point ownerCenter = owner.PointToScreen(new Point(owner.ActualWidth/2, owner.ActualHeight/2));
                        _window.Left = ownerCenter.X;
                        _window.Top = ownerCenter.Y;
                    }
                    catch (Exception e)
                    {
                        e.Log(MethodBase.GetCurrentMethod());
                    }
                }
                // Subscribed for every owner, hosted or not, so the helper is closed if the owner
                // unloads while the box is up.
                owner.Unloaded += owner_Unloaded;
            }
            // Window.Show is non-modal and returns at once; the blocking happens in the
            // MessageBox.Show call that follows.
            _window.Show();
        }

        void owner_Unloaded(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The null check makes repeated calls, and calls with no box showing, harmless.
        /// </summary>
        public void Close()
        {
            if (_window == null) { return; }
            _window.Close();
            _window = null;
            // Detaching here keeps one handler per box; otherwise each Show with the same owner
            // would add another subscription.
            if (_owner != null) { _owner.Unloaded -= owner_Unloaded; }
        }

        public MessageBoxResult Show(string messageBoxText)
        {
            InitializeWindow(null, null);
            return Close(MessageBox.Show(_window, messageBoxText));
        }
        public MessageBoxResult Show(string messageBoxText, string caption)
        {
            InitializeWindow(null, caption);
            return Close(MessageBox.Show(_window, messageBoxText, caption));
        }
        public MessageBoxResult Show(FrameworkElement owner, string messageBoxText)
        {
            InitializeWindow(owner, null);
            return Close(MessageBox.Show(_window, messageBoxText));
        }

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            InitializeWindow(null, caption);
            return Close(MessageBox.Show(_window, messageBoxText, caption, button));
        }
        public MessageBoxResult Show(FrameworkElement owner, string messageBoxText, string caption)
        {
            InitializeWindow(owner, caption);
            return Close(MessageBox.Show(_window, messageBoxText, caption));
        }

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            InitializeWindow(null, caption);
            return Close(MessageBox.Show(_window, messageBoxText, caption, button, icon));
        }
        public MessageBoxResult Show(FrameworkElement owner, string messageBoxText, string caption, MessageBoxButton button)
        {
            InitializeWindow(owner, caption);
            return Close(MessageBox.Show(_window, messageBoxText, caption, button));
        }

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            InitializeWindow(null, caption);
            return Close(MessageBox.Show(_window, messageBoxText, caption, button, icon, defaultResult));
        }
        public MessageBoxResult Show(FrameworkElement owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            InitializeWindow(owner, caption);
            return Close(MessageBox.Show(_window, messageBoxText, caption, button, icon));
        }

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            InitializeWindow(null, caption);
            return Close(MessageBox.Show(_window, messageBoxText, caption, button, icon, defaultResult, options));
        }
        public MessageBoxResult Show(FrameworkElement owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            InitializeWindow(owner, caption);
            return Close(MessageBox.Show(_window, messageBoxText, caption, button, icon, defaultResult));
        }

        public MessageBoxResult Show(FrameworkElement owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            InitializeWindow(owner, caption);
            return Close(MessageBox.Show(_window, messageBoxText, caption, button, icon, defaultResult, options));
        }
    }
}

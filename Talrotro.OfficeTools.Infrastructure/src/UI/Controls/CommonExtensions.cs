using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Talrotro.OfficeTools.Infrastructure.UI.Controls
{
    /// <summary>
    /// Extension and attached-property helpers shared by the controls in this namespace.
    /// </summary>
    public static class CommonExtensions
    {
        #region GetColor

        /// <summary>
        /// https://stackoverflow.com/questions/22258158/how-to-get-the-color-from-the-point-on-the-image-in-wpf-using-coordinates
        /// </summary>
        /// <param name="bitmapSource"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static System.Windows.Media.Color GetColor(this System.Windows.Media.Imaging.BitmapSource bitmapSource, double x, double y)
        {
            if (bitmapSource == null) { throw new ArgumentNullException("bitmapSource"); }

            // Coordinates are rounded to the nearest pixel, so x = 10.6 reads column 11. A point
            // outside the bitmap throws, and the colour picker callers catch that.
            CroppedBitmap cb = new CroppedBitmap(bitmapSource, new Int32Rect((int)Math.Round(x), (int)Math.Round(y), 1, 1));
            byte[] pixels = new byte[4];
            // Only one pixel is copied, so the stride is 4 bytes.
            cb.CopyPixels(pixels, 4, 0);
            // The bytes are read as blue, green, red, alpha, which assumes a 32-bit source in that
            // byte order.
            return Color.FromArgb(pixels[3], pixels[2], pixels[1], pixels[0]);
        }
        #endregion

        #region GetVisualParent

        /// <summary>
        /// Finds in the visual (not logical) tree for the parent object of the given type.
        /// </summary>
        /// <typeparam name="T">The type of the object being searched for.</typeparam>
        /// <param name="obj">The child object whose parent is being searched for.</param>
        /// <returns>Returns the desired parent object or null if none is found.</returns>
        public static T GetVisualParent<T>(this DependencyObject obj) where T : DependencyObject
        {
            Type desiredType = typeof(T);
            // The search starts at obj itself, so an obj that is already a T is returned. Reaching
            // the visual root without a match yields null.
            while (obj != null && !desiredType.IsInstanceOfType(obj)) { obj = VisualTreeHelper.GetParent(obj); }
            return (T)obj;
        }
        #endregion

        #region ForceSelectionIndex
        /// <summary>
        /// http://stackoverflow.com/questions/11294998/how-to-bind-the-selecteditem-property-of-a-combobox-that-contains-different-type
        /// </summary>
        public static readonly DependencyProperty ForceSelectionIndexProperty =
           DependencyProperty.RegisterAttached(
           "ForceSelectionIndex", typeof(int), typeof(CommonExtensions),
           new PropertyMetadata(-1, OnForceSelectionIndexChanged));

        public static void SetForceSelectionIndex(DependencyObject d, int index)
        {
            d.SetValue(ForceSelectionIndexProperty, index);
        }
        public static int GetForceSelectionIndex(DependencyObject d)
        {
            return (int)d.GetValue(ForceSelectionIndexProperty);
        }

        /// <summary>
        /// Holds the selector at the attached index: whenever the selection changes or layout
        /// updates, a different SelectedIndex is put back. The handlers are added on the first
        /// change only and read the index each time they run, so a later change moves them to the
        /// new index.
        /// </summary>
        public static void OnForceSelectionIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Selector cb = d as Selector;
            if (cb == null || (int)e.OldValue != -1) { return; }
            
            cb.SelectionChanged += (s, x) =>
            {
                int forceIndex = GetForceSelectionIndex(cb);
                if (cb.SelectedIndex != forceIndex && forceIndex < cb.Items.Count) {
                    Action action = () => { cb.SelectedIndex = forceIndex; };
                    // Deferred through the dispatcher so the selection is not changed again from
                    // inside its own SelectionChanged handler.
                    cb.Dispatcher.BeginInvoke(action, null);
                }
            };

            // Layout updates also fire when items arrive later, which raises no SelectionChanged.
            // The Items.Count check waits until the index exists.
            cb.LayoutUpdated += (s, x) =>
            {
                int forceIndex = GetForceSelectionIndex(cb);
                if (cb.SelectedIndex != forceIndex && forceIndex < cb.Items.Count) {
                    Action action = () => { cb.SelectedIndex = forceIndex; };
                    cb.Dispatcher.BeginInvoke(action, null);
                }
            };
        }
        #endregion

        #region UpdateTextOnEnter

        /// <summary>
        /// http://stackoverflow.com/questions/4889111/binding-textboxs-text-property-while-pressing-enter
        /// </summary>
        public static readonly DependencyProperty UpdateTextOnEnterProperty =
           DependencyProperty.RegisterAttached(
           "UpdateTextOnEnter", typeof(bool), typeof(CommonExtensions),
           new PropertyMetadata(OnUpdateTextOnEnterChanged));

        public static void SetUpdateTextOnEnter(DependencyObject d, bool value)
        {
            d.SetValue(UpdateTextOnEnterProperty, value);
        }
        public static bool GetUpdateTextOnEnter(DependencyObject d)
        {
            return (bool)d.GetValue(UpdateTextOnEnterProperty);
        }

        /// <summary>
        /// Pushes the Text binding to its source when Return is pressed, for bindings that
        /// otherwise update only on lost focus. True adds the handler once, false removes it.
        /// </summary>
        public static void OnUpdateTextOnEnterChanged( DependencyObject d,
           DependencyPropertyChangedEventArgs a)
        {
            FrameworkElement control = d as FrameworkElement;
            if (control == null) { return; }
            control.PreviewKeyDown -= UpdateSourceOnReturn;
            if ((bool)a.NewValue) { control.PreviewKeyDown += UpdateSourceOnReturn; }
        }

        private static void UpdateSourceOnReturn(object s, KeyEventArgs e)
        {
            FrameworkElement control = (FrameworkElement)s;
            if (e.Key != Key.Return) { return; }
            // TextBox.Text is tried first, then ComboBox.Text. An element with neither binding
            // ignores the key.
            BindingExpression bindingExpression = control.GetBindingExpression(TextBox.TextProperty) ??
                                                    control.GetBindingExpression(ComboBox.TextProperty);
            if (bindingExpression == null) { return; }
            bindingExpression.UpdateSource();
        }
        #endregion

        public static string GetColorString(this IColorInfo colorInfo)
        {
            // Null in, null out. Otherwise the result has the WPF form "#AARRGGBB"; opaque red
            // gives "#FFFF0000".
            return colorInfo?.Color.ToString();
        }

        public static string GetColorString(this ColorPicker colorPicker)
        {
            return colorPicker?.SelectedColorInfo.GetColorString();
        }
    }
}

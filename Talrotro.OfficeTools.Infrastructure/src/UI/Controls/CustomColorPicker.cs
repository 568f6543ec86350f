/*
 * Colour-picking control whose Red, Green and Blue byte properties hold the chosen colour, with
 * attached properties that let elements in its template drive and follow those values. An Image
 * marked with IsColorPickerImage copies the clicked pixel into Red, Green and Blue. An element
 * marked with IsColorPointer jumps to the mouse on a click, and when the channels change by other
 * means it moves to the closest-coloured pixel. A TextBox marked with ByteValuesOnly keeps its
 * text within 0 to 255, and OKCommand closes the host window with a true result.
 */
using Talrotro.OfficeTools.Infrastructure.Common.Types;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Talrotro.OfficeTools.Infrastructure.UI.Controls
{
    public class CustomColorPicker : Control
    {
        public static readonly DependencyProperty OKCommandProperty;
        public ICommand OKCommand
        {
            get { return (ICommand)GetValue(OKCommandProperty); }
            set { SetValue(OKCommandProperty, value); }
        }

        public static readonly DependencyProperty InitialColorProperty;
        public Color InitialColor
        {
            get { return (Color)GetValue(InitialColorProperty); }
            set { SetValue(InitialColorProperty, value); }
        }

        public static readonly DependencyProperty RedProperty;
        public byte Red
        {
            get { return (byte)GetValue(RedProperty); }
            set { SetValue(RedProperty, value); }
        }

        public static readonly DependencyProperty GreenProperty;
        public byte Green
        {
            get { return (byte)GetValue(GreenProperty); }
            set { SetValue(GreenProperty, value); }
        }

        public static readonly DependencyProperty BlueProperty;
        public byte Blue
        {
            get { return (byte)GetValue(BlueProperty); }
            set { SetValue(BlueProperty, value); }
        }


        /// <summary>
        /// All dependency properties, including the attached ones declared further down, are
        /// registered here before any instance exists. The style key override makes the control use
        /// the style keyed on its own type.
        /// </summary>
        static CustomColorPicker()
        {
            OKCommandProperty = DependencyProperty.Register("OKCommand", typeof(ICommand), typeof(CustomColorPicker));
            InitialColorProperty = DependencyProperty.Register("InitialColor", typeof(Color), typeof(CustomColorPicker));
            RedProperty = DependencyProperty.Register("Red", typeof(byte), typeof(CustomColorPicker));
            GreenProperty = DependencyProperty.Register("Green", typeof(byte), typeof(CustomColorPicker));
            BlueProperty = DependencyProperty.Register("Blue", typeof(byte), typeof(CustomColorPicker));
            IsColorPointerProperty = DependencyProperty.RegisterAttached("IsColorPointer", typeof(CustomColorPicker), typeof(CustomColorPicker), new PropertyMetadata(OnIsColorPointerChanged));
            ByteValuesOnlyProperty = DependencyProperty.RegisterAttached("ByteValuesOnly", typeof(bool), typeof(CustomColorPicker), new PropertyMetadata(OnByteValuesOnlyChanged));
            IsColorPickerImageProperty = DependencyProperty.RegisterAttached("IsColorPickerImage", typeof(CustomColorPicker), typeof(CustomColorPicker), new PropertyMetadata(OnIsColorPickerImageChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomColorPicker), new FrameworkPropertyMetadata(typeof(CustomColorPicker)));
        }
        public CustomColorPicker() : base()
        {
            // WPF accepts DialogResult only on a window opened with ShowDialog, so this command
            // expects the control to sit in a modal dialog.
            OKCommand = new DelegateCommand(obj =>
            {
                Window window = Window.GetWindow(this);
                window.DialogResult = true;
                window.Close();

            }, (obj) => true);
        }

        #region IsColorPointer
        /// <summary>
        /// http://stackoverflow.com/questions/16818437/how-to-find-coordinates-on-an-image-by-looking-for-a-specific-hsv-color
        /// </summary>
        public static readonly DependencyProperty IsColorPointerProperty;
        public static void SetIsColorPointer(DependencyObject d, CustomColorPicker colorPicker)
        {
            d.SetValue(IsColorPointerProperty, colorPicker);
        }
        public static CustomColorPicker GetIsColorPointer(DependencyObject d)
        {
            return (CustomColorPicker)d.GetValue(IsColorPointerProperty);
        }

        /// <summary>
        /// Wiring needs the marked element to be a logical child of a Canvas whose first child is
        /// an Image with a BitmapSource; if any link is missing, nothing is hooked up.
        /// </summary>
        public static void OnIsColorPointerChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs eventArg)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element == null) { return; }
            Canvas canvas = LogicalTreeHelper.GetParent(d) as Canvas;
            if (canvas == null) { return; }
            CustomColorPicker colorPicker = (CustomColorPicker)eventArg.NewValue;
            if (colorPicker == null) { return; }
            Image img = canvas.Children[0] as Image;
            if (img == null) { return; }
            BitmapSource bitmapImage = img.Source as BitmapSource;
            if (bitmapImage == null) { return; }

            // Shared by the closures below and true while a move or search is queued. Preview
            // events tunnel from the canvas down to the image, so a canvas click sets it before
            // the image handler changes the channels, and those changes start no search.
            bool updatingPointer = false;
            Action<double, double> updatePointer = (x, y)=>{
                // Centres the element on the point: a 10 by 10 pointer at (50, 30) gets Left 45
                // and Top 25.
                Canvas.SetLeft(element, x - element.ActualWidth / 2);
                Canvas.SetTop(element, y - element.ActualHeight / 2);
                updatingPointer = false;
            };
            
            canvas.PreviewMouseLeftButtonDown += (s, e) =>
            {
                updatingPointer = true;
                Point pos = Mouse.GetPosition(canvas);
                Action action = () => updatePointer(pos.X, pos.Y);
                element.Dispatcher.BeginInvoke(action, null);
            };
            // Scans the canvas column by column, treating canvas units as bitmap pixels, and keeps
            // the point with the smallest sum of absolute R, G and B differences (0 to 765).
            // Target (200, 100, 50) against pixel (198, 103, 50) gives 2 + 3 + 0 = 5.
            Action searchUpdatePointer = () =>
            {
                updatingPointer = false;
                int bestDist = int.MaxValue;
                int bestX = -1;
                int bestY = -1;
                Color color = Color.FromRgb(colorPicker.Red, colorPicker.Green, colorPicker.Blue);
                for (int testX = 0; testX < canvas.ActualWidth; ++testX)
                {
                    for (int testY = 0; testY < canvas.ActualHeight; ++testY)
                    {
                        // Points where GetColor throws, such as those outside the bitmap, are
                        // skipped by the empty catch.
                        try {
                        Color testColor = bitmapImage.GetColor(testX, testY);
                        int dist = Math.Abs(testColor.R - color.R) + Math.Abs(testColor.G - color.G) + Math.Abs(testColor.B - color.B);
                        if (dist < bestDist)
                        {
                            bestDist = dist;
                            bestX = testX;
                            bestY = testY;
                            // A distance under 10 ends this column, and the matching check after
                            // the inner loop ends the scan, so the first near match wins over the
                            // exact best.
                            if (bestDist < 10)
                            {
                                break; //close enough
                            }
                        }
                        } catch { }
                    }
                    if (bestDist < 10)
                    {
                        break; //close enough
                    }
                }
                // Both stay -1 only if no point could be read, and then the pointer keeps its
                // place.
                if (bestX >= 0 && bestY >= 0)
                {
                    updatePointer(bestX, bestY);
                }
            };
            // The first channel change queues one search and the flag makes later changes skip
            // until it starts. The search reads the current values, so setting all three channels
            // costs a single scan.
            PropertyDescriptor propDescr = DependencyPropertyDescriptor.FromProperty(CustomColorPicker.RedProperty, colorPicker.GetType());
            propDescr.AddValueChanged(colorPicker, (s, e) =>
                {
                    if (updatingPointer) { return; }
                    updatingPointer = true;
                    element.Dispatcher.BeginInvoke(searchUpdatePointer, null);
                }
            );
            propDescr = DependencyPropertyDescriptor.FromProperty(CustomColorPicker.GreenProperty, colorPicker.GetType());
            propDescr.AddValueChanged(colorPicker, (s, e) =>
                {
                    if (updatingPointer) { return; }
                    updatingPointer = true;
                    element.Dispatcher.BeginInvoke(searchUpdatePointer, null);
                }
            );
            propDescr = DependencyPropertyDescriptor.FromProperty(CustomColorPicker.BlueProperty, colorPicker.GetType());
            propDescr.AddValueChanged(colorPicker, (s, e) =>
                {
                    if (updatingPointer) { return; }
                    updatingPointer = true;
                    element.Dispatcher.BeginInvoke(searchUpdatePointer, null);
                }
            );
        }
        #endregion

        #region ByteValuesOnly

        public static readonly DependencyProperty ByteValuesOnlyProperty;
        public static void SetByteValuesOnly(DependencyObject d, bool value)
        {
            d.SetValue(ByteValuesOnlyProperty, value);
        }
        public static bool GetByteValuesOnly(DependencyObject d)
        {
            return (bool)d.GetValue(ByteValuesOnlyProperty);
        }

        public static void OnByteValuesOnlyChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs eventArg)
        {
            TextBox textBox = d as TextBox;
            if (textBox == null) { return; }

            // Last accepted text, starting empty; only TextBox targets reach this point.
            string prevText = "";
            textBox.TextChanged += (s, e) =>
            {
                string text = textBox.Text;
                // Stops the revert below from looping, since assigning Text raises TextChanged
                // again.
                if (text == prevText) { return; }
                byte b = 0;
                // Empty text is let through while typing, but anything else must parse as a byte.
                // Typing 256 after 25 fails and the box goes back to 25.
                if (!String.IsNullOrEmpty(text) && !byte.TryParse(text, out b)) { 
                    textBox.Text = prevText; 
                    return; 
                }
                else { 
                    prevText = text; 
                }
            };
            textBox.LostFocus += (s, e) =>
            {
                string text = textBox.Text;
                byte b = 0;
                // On leaving the box, empty or invalid text becomes 0, so the field is never left
                // empty.
                if (!byte.TryParse(text, out b))
                {
                    textBox.Text = "0"; 
                }
            };

        }
        #endregion

        #region IsColorPickerImage

        public static readonly DependencyProperty IsColorPickerImageProperty;
        public static void SetIsColorPickerImage(DependencyObject d, CustomColorPicker colorPicker)
        {
            d.SetValue(IsColorPickerImageProperty, colorPicker);
        }
        public static CustomColorPicker GetIsColorPickerImage(DependencyObject d)
        {
            return (CustomColorPicker)d.GetValue(IsColorPickerImageProperty);
        }

        /// <summary>
        /// Each click reads the pixel under the mouse, using the Image's own coordinates as pixel
        /// coordinates, and writes its channels into the picker. Alpha is dropped.
        /// </summary>
        public static void OnIsColorPickerImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs eventArg)
        {
            Image image = d as Image;
            if (image == null) { return; }
            CustomColorPicker colorPicker = (CustomColorPicker)eventArg.NewValue;
            if (colorPicker == null) { return; }

            image.PreviewMouseLeftButtonDown += (s, e) =>
            {
                // Clicks that cannot be sampled, such as a source that is not a BitmapSource or a
                // point outside the bitmap, are ignored by the empty catch.
                try {
                Point pos = Mouse.GetPosition(image);
                Color color = ((BitmapSource)image.Source).GetColor(pos.X, pos.Y);
                colorPicker.Red = color.R;
                colorPicker.Green = color.G;
                colorPicker.Blue = color.B;
                } catch {}
            };
        }
        #endregion
    }
}

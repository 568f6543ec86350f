/*
 * Provides a WPF colour-picker control that offers standard and theme palettes, tracks the
 * selected colour, and can open a dialog for a custom RGB colour. A selection can come from a
 * mouse press on any element whose DataContext is an IColorInfo, from the custom-colour dialog, or
 * from code or a binding setting SelectedColorInfo. Each path ends by writing SelectedColorInfo,
 * and its change callback keeps the private list of the selection and then the control in step.
 * Enumerating the control yields that list. The palettes are static and shared by all instances;
 * GetColorInfo maps a name or hex string to a palette entry, a parsed colour or the "No Color"
 * entry.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Talrotro.OfficeTools.Infrastructure.Common.Types;
using Talrotro.OfficeTools.Infrastructure.Common.Extensions;

namespace Talrotro.OfficeTools.Infrastructure.UI.Controls
{
    /// <summary>
    /// Implements IEnumerable so the control can be enumerated as a sequence of the current
    /// selection followed by the control itself. It takes its look from the default style that the
    /// static constructor keys to this type.
    /// </summary>
    public class ColorPicker : Control, IEnumerable
    {
        #region Public Properties

        /// <summary>
        /// The bool properties below are registered without metadata, so they default to false
        /// until the constructor sets them. SelectedColorInfo defaults to null.
        /// </summary>
        public static readonly DependencyProperty StandardColorsProperty = DependencyProperty.Register("StandardColors", typeof(ObservableCollection<IColorInfo>), typeof(ColorPicker));
        public static readonly DependencyProperty ThemeColorsProperty = DependencyProperty.Register("ThemeColors", typeof(ObservableCollection<IThemeColorInfo>), typeof(ColorPicker));
        /// <summary>
        /// The callback runs on every effective value change, whether it comes from a click, the
        /// dialog, code or a binding. Setting the same instance again raises no change and does not
        /// run the callback.
        /// </summary>
        public static readonly DependencyProperty SelectedColorInfoProperty = DependencyProperty.Register("SelectedColorInfo", typeof(IColorInfo), typeof(ColorPicker),
            new PropertyMetadata((d, e) => ((ColorPicker)d).OnSelectedColorInfoChanged(e.NewValue)));
        public static readonly DependencyProperty MoreColorsCommandProperty = DependencyProperty.Register("MoreColorsCommand", typeof(ICommand), typeof(ColorPicker));

        /// <summary>
        /// Item 0 is always the current selection and the control itself follows it. Every
        /// selection change, by a click or by code or binding, puts the new colour in place of the
        /// old one at index 0, so the list stays at two entries.
        /// </summary>
        private ObservableCollection<object> _enumerable;

        /// <summary>
        /// Keeps index 0 of the enumerable list in step with the dependency property. After a
        /// click, index 0 already holds the new colour, so the write stores the same value again.
        /// </summary>
        private void OnSelectedColorInfoChanged(object newColor)
        {
            // The constructor sets SelectedColorInfo before it creates the list, so the first
            // callback sees null and must skip.
            if (_enumerable != null)
            {
                _enumerable[0] = newColor;
            }
        }

        public static readonly DependencyProperty StandardColorTitleProperty = DependencyProperty.Register("StandardColorTitle", typeof(string), typeof(ColorPicker));
        public static readonly DependencyProperty ThemeColorTitleProperty = DependencyProperty.Register("ThemeColorTitle", typeof(string), typeof(ColorPicker));
        /// <summary>
        /// These flags and titles are plain dependency properties. This class only writes them
        /// (constructor and MakeOffice2003); nothing here reads them.
        /// </summary>
        public static readonly DependencyProperty ShowStandardColorsProperty = DependencyProperty.Register("ShowStandardColors", typeof(bool), typeof(ColorPicker));
        public static readonly DependencyProperty ShowThemeColorsProperty = DependencyProperty.Register("ShowThemeColors", typeof(bool), typeof(ColorPicker));
        public static readonly DependencyProperty AllowMoreColorsProperty = DependencyProperty.Register("AllowMoreColors", typeof(bool), typeof(ColorPicker));

        /// <summary>
        /// A shared, transparent "No Color" entry that is the initial selection and the fallback
        /// result of GetColorInfo. Every instance's NoColorInfo returns this same object, so
        /// reference comparisons against it work across pickers.
        /// </summary>
        public static readonly IColorInfo _NoColorInfo = new ColorInfo() { Color = Colors.Transparent, ColorName = "No Color" };
        /// <summary>
        /// MoreColorsCommand Property
        /// </summary>
        public ICommand MoreColorsCommand
        {
            get { return (ICommand)GetValue(MoreColorsCommandProperty); }
            set { SetValue(MoreColorsCommandProperty, value); }
        }
        /// <summary>
        /// Selected ColorInfo Property
        /// </summary>
        public IColorInfo SelectedColorInfo
        {
            get { return (IColorInfo)GetValue(SelectedColorInfoProperty); }
            set { SetValue(SelectedColorInfoProperty, value); }
        }

        /// <summary>
        /// Each instance gets its own outer collection. The IColorInfo items inside it are the
        /// shared static objects, not copies.
        /// </summary>
        public ObservableCollection<IColorInfo> StandardColors
        {
            get { return (ObservableCollection<IColorInfo>)GetValue(StandardColorsProperty); }
            set { SetValue(StandardColorsProperty, value); }
        }

        /// <summary>
        /// The outer collection is per instance, but the ThemeColorInfo groups and their inner
        /// Colors collections are the shared static ones. A change to an inner collection therefore
        /// shows in every picker.
        /// </summary>
        public ObservableCollection<IThemeColorInfo> ThemeColors
        {
            get { return (ObservableCollection<IThemeColorInfo>)GetValue(ThemeColorsProperty); }
            set { SetValue(ThemeColorsProperty, value); }
        }
        #endregion

        static ColorPicker()
        {
            // Makes WPF look up the default template under this type's key rather than under
            // Control's key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        /// <summary>
        /// Sets up per-instance palettes and the initial selection, hooks the click handler, and
        /// builds the command that opens the custom-colour dialog.
        /// </summary>
        public ColorPicker()
        {
            AllowMoreColors = true;
            StandardColors = new ObservableCollection<IColorInfo>(Office2007StandardColors);
            ThemeColors = new ObservableCollection<IThemeColorInfo>(Office2007ThemeColors);

            // The selection is set before the list exists. The change callback therefore skips,
            // and the following two lines build the list by hand.
            SelectedColorInfo = NoColorInfo;
            // After the insert below, the list holds [NoColorInfo, this].
            _enumerable = new ObservableCollection<object> { this };
            _enumerable.Insert(0, SelectedColorInfo);

            StandardColorTitle = "Standard Colors";
            ThemeColorTitle = "Theme Colors";
            ShowStandardColors = true;
            ShowThemeColors = true;

            // Uses the tunnelling preview event, so the handler sees the press before child
            // elements can handle it. The colour comes from whatever element is directly under the
            // mouse, not from the event source.
            this.PreviewMouseDown += (s, e) =>
            {
                // DirectlyOver can be a non-framework element or null, for example a
                // ContentElement. In either case the press is ignored.
                FrameworkElement item = Mouse.DirectlyOver as FrameworkElement;
                if (item == null)
                    return;

                // Only elements whose DataContext is an IColorInfo select a colour; presses on
                // anything else fall through untouched.
                IColorInfo newColor = item.DataContext as IColorInfo;
                if (newColor == null)
                    return;
                {
                    // Replaces the old selection at index 0 before the property is set. The change
                    // callback then writes the same value to index 0 again, and the list stays at
                    // two entries.
                    this._enumerable.Remove(SelectedColorInfo);
                    this._enumerable.Insert(0, newColor);
                    SelectedColorInfo = newColor;
                }
            };

            // Opens a modal, topmost window holding a CustomColorPicker that is seeded from the
            // current selection. Only a true dialog result changes the selection. CanExecute
            // always returns true.
            MoreColorsCommand = new DelegateCommand(obj =>
            {
                try
                {
                    var customColorpickerWindow = new Window
                    {
                        Topmost = true,
                        SizeToContent = SizeToContent.WidthAndHeight,
                        Title = "Colors",
                        ResizeMode = ResizeMode.NoResize
                    };
                    // Screen position of the control's top-left corner. PointToScreen throws if
                    // the control is not connected to a presentation source; the catch below logs
                    // that.
                    var locationFromScreen = this.PointToScreen(default(Point));
                    customColorpickerWindow.Left = locationFromScreen.X;
                    // Places the dialog just below the control. For example, a control at screen
                    // (100, 200) with ActualHeight 24 gives Left 100 and Top 224.
                    customColorpickerWindow.Top = locationFromScreen.Y + this.ActualHeight;
                    customColorpickerWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    customColorpickerWindow.Background = Brushes.Silver;
                    // Gives the dialog an owner so it stays with the window that hosts the picker.
                    // Window.GetWindow returns null if the control is not inside a window.
                    customColorpickerWindow.Owner = Window.GetWindow(this);

                    // Both the initial colour and the channels come from SelectedColorInfo. If a
                    // binding has set it to null, these reads throw and the catch logs the error.
                    CustomColorPicker child = new CustomColorPicker();
                    child.InitialColor = SelectedColorInfo.Color;
                    child.Red = SelectedColorInfo.Color.R;
                    child.Green = SelectedColorInfo.Color.G;
                    child.Blue = SelectedColorInfo.Color.B;
                    customColorpickerWindow.Content = child;
                    if (customColorpickerWindow.ShowDialog() == true)
                    {
                        // Only the RGB channels are read back, so the custom colour is always
                        // fully opaque. The new ColorInfo has no name.
                        var showRgb = Color.FromRgb(child.Red, child.Green, child.Blue);
                        var customColorInfo = new ColorInfo() { Color = showRgb };


                        // Same replace-then-set order as the click handler, so index 0 holds the
                        // new custom colour.
                        _enumerable.Remove(SelectedColorInfo);
                        _enumerable.Insert(0, customColorInfo);
                        SelectedColorInfo = customColorInfo;
                    }
                }
                catch (Exception ex)
                {
                    // Every failure while building or showing the dialog is logged against this
                    // method and swallowed, and the selection is left as it was.
                    ex.Log(MethodInfo.GetCurrentMethod());
                }
            },
            obj => { return true; });
        }

        /// <summary>
        /// Yields the current selection first and then the control itself.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _enumerable.GetEnumerator();
        }

        public string StandardColorTitle
        {
            get { return (string)GetValue(StandardColorTitleProperty); }
            set { SetValue(StandardColorTitleProperty, value); }
        }

        public string ThemeColorTitle
        {
            get { return (string)GetValue(ThemeColorTitleProperty); }
            set { SetValue(ThemeColorTitleProperty, value); }
        }

        public bool ShowStandardColors
        {
            get { return (bool)GetValue(ShowStandardColorsProperty); }
            set { SetValue(ShowStandardColorsProperty, value); }
        }

        public bool ShowThemeColors
        {
            get { return (bool)GetValue(ShowThemeColorsProperty); }
            set { SetValue(ShowThemeColorsProperty, value); }
        }

        public bool AllowMoreColors
        {
            get { return (bool)GetValue(AllowMoreColorsProperty); }
            set { SetValue(AllowMoreColorsProperty, value); }
        }

        #region Office 2007 standard colors

        /// <summary>
        /// Ten standard colours, of which only two carry names. The constructor copies this list
        /// into each instance's StandardColors, and GetColorInfo searches it first.
        /// </summary>
        public static readonly IEnumerable<IColorInfo> Office2007StandardColors = new List<IColorInfo>
        {
            new ColorInfo {Color = Color.FromRgb(0xc0, 0x00, 0x00)},
            new ColorInfo {Color = Color.FromRgb(0xff, 0x00, 0x00), ColorName = "Red"},
            new ColorInfo {Color = Color.FromRgb(0xff, 0xc0, 0x00)},
            new ColorInfo {Color = Color.FromRgb(0xff, 0xff, 0x00), ColorName = "Yellow"},
            new ColorInfo {Color = Color.FromRgb(0x92, 0xD0, 0x50)},
            new ColorInfo {Color = Color.FromRgb(0x00, 0xB0, 0x50)},
            new ColorInfo {Color = Color.FromRgb(0x00, 0xB0, 0xF0)},
            new ColorInfo {Color = Color.FromRgb(0x00, 0x70, 0xC0)},
            new ColorInfo {Color = Color.FromRgb(0x00, 0x20, 0x60)},
            new ColorInfo {Color = Color.FromRgb(0x70, 0x30, 0xA0)}
        };

        #endregion

        #region Office 2007 theme colors

        /// <summary>
        /// Ten groups of six colours. In each group only the first entry has a name, and five
        /// unnamed entries follow it. GetColorInfo searches these last among the lists.
        /// </summary>
        public static readonly IEnumerable<IThemeColorInfo> Office2007ThemeColors = new ObservableCollection<IThemeColorInfo>
        {
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo { Color = Color.FromRgb(0xff, 0xff, 0xff), ColorName = "White, Background 1" },
                    new ColorInfo { Color = Color.FromRgb(0xf2, 0xf2, 0xf2) },
                    new ColorInfo { Color = Color.FromRgb(0xd8, 0xd8, 0xd8) },
                    new ColorInfo { Color = Color.FromRgb(0xbf, 0xbf, 0xbf) },
                    new ColorInfo { Color = Color.FromRgb(0xa5, 0xa5, 0xa5) },
                    new ColorInfo { Color = Color.FromRgb(0x7f, 0x7f, 0x7f) }
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo> 
                { 
                    new ColorInfo {Color = Color.FromRgb(0x00, 0x00, 0x00), ColorName = "Black, Text 1"},
                    new ColorInfo {Color = Color.FromRgb(0x80, 0x80, 0x80)},
                    new ColorInfo {Color = Color.FromRgb(0x5a, 0x5a, 0x5a)},
                    new ColorInfo {Color = Color.FromRgb(0x40, 0x40, 0x40)},
                    new ColorInfo {Color = Color.FromRgb(0x27, 0x27, 0x27)},
                    new ColorInfo {Color = Color.FromRgb(0x0d, 0x0d, 0x0d)}
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo> 
                { 
                    new ColorInfo {Color = Color.FromRgb(0xee, 0xec, 0xe1), ColorName = "Tan, Background 2"},
                    new ColorInfo {Color = Color.FromRgb(0xdd, 0xd9, 0xc3)},
                    new ColorInfo {Color = Color.FromRgb(0xc5, 0xbe, 0x97)},
                    new ColorInfo {Color = Color.FromRgb(0x94, 0x8b, 0x54)},
                    new ColorInfo {Color = Color.FromRgb(0x4a, 0x45, 0x2a)},
                    new ColorInfo {Color = Color.FromRgb(0x1d, 0x1b, 0x11)}
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0x1f, 0x49, 0x7d), ColorName = "Dark Blue, Text 2"},
                    new ColorInfo {Color = Color.FromRgb(0xc5, 0xd9, 0xf1)},
                    new ColorInfo {Color = Color.FromRgb(0x8d, 0xb4, 0xe3)},
                    new ColorInfo {Color = Color.FromRgb(0x53, 0x8e, 0xd5)},
                    new ColorInfo {Color = Color.FromRgb(0x16, 0x37, 0x5d)},
                    new ColorInfo {Color = Color.FromRgb(0x0f, 0x25, 0x43)}
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0x4f, 0x81, 0xbd), ColorName = "Blue, Accent 1"},
                    new ColorInfo {Color = Color.FromRgb(0xdb, 0xe5, 0xf1)},
                    new ColorInfo {Color = Color.FromRgb(0xb8, 0xcc, 0xe4)},
                    new ColorInfo {Color = Color.FromRgb(0x95, 0xb3, 0xd7)},
                    new ColorInfo {Color = Color.FromRgb(0x37, 0x60, 0x91)},
                    new ColorInfo {Color = Color.FromRgb(0x25, 0x40, 0x61)}
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0xc0, 0x50, 0x4d), ColorName = "Red, Accent 2"},
                    new ColorInfo {Color = Color.FromRgb(0xf2, 0xdd, 0xdc)},
                    new ColorInfo {Color = Color.FromRgb(0xe6, 0xb9, 0xb8)},
                    new ColorInfo {Color = Color.FromRgb(0xd9, 0x97, 0x95)},
                    new ColorInfo {Color = Color.FromRgb(0x95, 0x37, 0x35)},
                    new ColorInfo {Color = Color.FromRgb(0x63, 0x25, 0x23)}
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0x9b, 0xbb, 0x59), ColorName = "Olive Green, Accent 3"},
                    new ColorInfo {Color = Color.FromRgb(0xea, 0xf1, 0xdd)},
                    new ColorInfo {Color = Color.FromRgb(0xd7, 0xe4, 0xbc)},
                    new ColorInfo {Color = Color.FromRgb(0xc2, 0xd6, 0x9a)},
                    new ColorInfo {Color = Color.FromRgb(0x75, 0x92, 0x3c)},
                    new ColorInfo {Color = Color.FromRgb(0x4f, 0x62, 0x28)}
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0x80, 0x64, 0xa2), ColorName = "Purple, Accent 4"},
                    new ColorInfo {Color = Color.FromRgb(0xe5, 0xe0, 0xec)},
                    new ColorInfo {Color = Color.FromRgb(0xcc, 0xc0, 0xda)},
                    new ColorInfo {Color = Color.FromRgb(0xb2, 0xa1, 0xc7)},
                    new ColorInfo {Color = Color.FromRgb(0x60, 0x49, 0x7b)},
                    new ColorInfo {Color = Color.FromRgb(0x3f, 0x31, 0x51)}
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0x4b, 0xac, 0xc6), ColorName = "Aqua, Accent 5"},
                    new ColorInfo {Color = Color.FromRgb(0xdb, 0xee, 0xf3)},
                    new ColorInfo {Color = Color.FromRgb(0xb6, 0xdd, 0xe8)},
                    new ColorInfo {Color = Color.FromRgb(0x93, 0xcd, 0xdd)},
                    new ColorInfo {Color = Color.FromRgb(0x31, 0x84, 0x9b)},
                    new ColorInfo {Color = Color.FromRgb(0x21, 0x58, 0x67)}
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0xf7, 0x96, 0x46), ColorName = "Orange, Accent 6"},
                    new ColorInfo {Color = Color.FromRgb(0xfd, 0xe9, 0xd9)},
                    new ColorInfo {Color = Color.FromRgb(0xfc, 0xd5, 0xb4)},
                    new ColorInfo {Color = Color.FromRgb(0xfa, 0xc0, 0x90)},
                    new ColorInfo {Color = Color.FromRgb(0xe3, 0x6c, 0x09)},
                    new ColorInfo {Color = Color.FromRgb(0x97, 0x48, 0x07)}
                }
            }
        };

        #endregion

        /// <summary>
        /// Cache for DotNetColors; it stays null until the first read.
        /// </summary>
        private static IList<IColorInfo> _dotNetColors;
        /// <summary>
        /// Builds, on first access, one named ColorInfo for each public static Color property of
        /// System.Windows.Media.Colors, and returns the same list afterwards. The order follows
        /// reflection's property order, which is not guaranteed. Where two names share a value,
        /// GetColorInfo's hex match returns whichever comes first.
        /// </summary>
        public static IEnumerable<IColorInfo> DotNetColors
        {
            get
            {
                if (_dotNetColors == null)
                {
                    _dotNetColors = new List<IColorInfo>();

                    // BindingFlags.Static and Public select the colour properties. Every public
                    // static property of Colors is of type Color, so the cast below holds.
                    var pinfos = typeof(Colors).GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty);

                    foreach (var pi in pinfos)
                    {
                        // A static property has no instance, so null is passed as the target, and
                        // no index arguments are needed.
                        Color col = (Color)pi.GetValue(null, null);
                        var ci = new ColorInfo { Color = col, ColorName = pi.Name };
                         
                        _dotNetColors.Add(ci);
                    }
                }

                return _dotNetColors;
            }
        }


        #region Office 2003 standard Colors

        /// <summary>
        /// Fourteen unnamed colours; two entries share the same value. GetColorInfo does not search
        /// this list.
        /// </summary>
        public static readonly IEnumerable<IColorInfo> Office2003StandardColors = new List<IColorInfo>
        {
            new ColorInfo {Color = Color.FromRgb(0x99, 0x99, 0xff)},
            new ColorInfo {Color = Color.FromRgb(0x99, 0x33, 0x66)},
            new ColorInfo {Color = Color.FromRgb(0xff, 0xff, 0x99)},
            new ColorInfo {Color = Color.FromRgb(0xcc, 0xff, 0xff)},
            new ColorInfo {Color = Color.FromRgb(0x80, 0x00, 0x80)},
            new ColorInfo {Color = Color.FromRgb(0xff, 0x80, 0x80)},
            new ColorInfo {Color = Color.FromRgb(0xcc, 0xcc, 0xff)},
            new ColorInfo {Color = Color.FromRgb(0x00, 0x00, 0x80)},
            new ColorInfo {Color = Color.FromRgb(0xff, 0x00, 0xff)},
            new ColorInfo {Color = Color.FromRgb(0x00, 0xff, 0xff)},
            new ColorInfo {Color = Color.FromRgb(0x80, 0x00, 0x80)},
            new ColorInfo {Color = Color.FromRgb(0x80, 0x00, 0x00)},
            new ColorInfo {Color = Color.FromRgb(0x00, 0x80, 0x80)},
            new ColorInfo {Color = Color.FromRgb(0x00, 0x00, 0xff)}
        };

        #endregion

        #region Office 2003 theme colors

        /// <summary>
        /// Eight groups of five unnamed colours. MakeOffice2003 copies this outer collection into
        /// ThemeColors.
        /// </summary>
        public static readonly IEnumerable<IThemeColorInfo> Office2003ThemeColors = new ObservableCollection<IThemeColorInfo>
        {
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0x00, 0x00, 0x00)},
                    new ColorInfo {Color = Color.FromRgb(0x80, 0x00, 0x00)},
                    new ColorInfo {Color = Color.FromRgb(0xff, 0x00, 0x00)},
                    new ColorInfo {Color = Color.FromRgb(0xff, 0x00, 0xff)},
                    new ColorInfo {Color = Color.FromRgb(0xff, 0x99, 0xcc)},
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0x99, 0x33, 0x00)},
                    new ColorInfo {Color = Color.FromRgb(0xff, 0x66, 0x00)},
                    new ColorInfo {Color = Color.FromRgb(0xff, 0x99, 0x00)},
                    new ColorInfo {Color = Color.FromRgb(0xff, 0xcc, 0x00)},
                    new ColorInfo {Color = Color.FromRgb(0xff, 0xcc, 0x99)},
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0x33, 0x33, 0x00)},
                    new ColorInfo {Color = Color.FromRgb(0x99, 0x33, 0x00)},
                    new ColorInfo {Color = Color.FromRgb(0x99, 0xcc, 0x00)},
                    new ColorInfo {Color = Color.FromRgb(0xff, 0xcc, 0x00)},
                    new ColorInfo {Color = Color.FromRgb(0xff, 0xff, 0x99)},
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0x00, 0x33, 0x00)},
                    new ColorInfo {Color = Color.FromRgb(0x00, 0x80, 0x02)},
                    new ColorInfo {Color = Color.FromRgb(0x33, 0x99, 0x66)},
                    new ColorInfo {Color = Color.FromRgb(0x00, 0xff, 0x00)},
                    new ColorInfo {Color = Color.FromRgb(0xcc, 0xff, 0xcc)},
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0x00, 0x33, 0x66)},
                    new ColorInfo {Color = Color.FromRgb(0x00, 0x80, 0x80)},
                    new ColorInfo {Color = Color.FromRgb(0x33, 0xcc, 0xcc)},
                    new ColorInfo {Color = Color.FromRgb(0x00, 0xcc, 0xff)},
                    new ColorInfo {Color = Color.FromRgb(0xcc, 0xff, 0xff)},
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0x00, 0x00, 0x80)},
                    new ColorInfo {Color = Color.FromRgb(0x00, 0x00, 0xff)},
                    new ColorInfo {Color = Color.FromRgb(0x33, 0x66, 0xff)},
                    new ColorInfo {Color = Color.FromRgb(0x99, 0x99, 0xff)},
                    new ColorInfo {Color = Color.FromRgb(0xcc, 0xff, 0xff)},
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0x00, 0x33, 0x33)},
                    new ColorInfo {Color = Color.FromRgb(0x66, 0x66, 0x99)},
                    new ColorInfo {Color = Color.FromRgb(0x66, 0x00, 0x66)},
                    new ColorInfo {Color = Color.FromRgb(0x80, 0x00, 0x80)},
                    new ColorInfo {Color = Color.FromRgb(0xff, 0x99, 0xcc)},
                }
            },
            new ThemeColorInfo 
            { 
                Colors = new ObservableCollection<IColorInfo>
                {
                    new ColorInfo {Color = Color.FromRgb(0x33, 0x33, 0x33)},
                    new ColorInfo {Color = Color.FromRgb(0x80, 0x80, 0x80)},
                    new ColorInfo {Color = Color.FromRgb(0x96, 0x96, 0x96)},
                    new ColorInfo {Color = Color.FromRgb(0xc0, 0xc0, 0xc0)},
                    new ColorInfo {Color = Color.FromRgb(0xff, 0xff, 0xff)},
                }
            }
        };

        #endregion

        /// <summary>
        /// Switches an instance to the Office2003ThemeColors palette. It drops standard colours,
        /// hides them, clears the theme title and turns off AllowMoreColors; ShowThemeColors stays
        /// true from the constructor. It does not change the current selection, and a later
        /// assignment to any of these properties overrides it.
        /// </summary>
        public void MakeOffice2003()
        {
            AllowMoreColors = false;
            // StandardColors becomes null rather than empty, so code bound to it sees no
            // collection at all.
            StandardColors = null;
            ThemeColorTitle = "";
            ThemeColors = new ObservableCollection<IThemeColorInfo>(Office2003ThemeColors);
            ShowStandardColors = false;
        }

        /// <summary>
        /// Returns the shared static entry, so every instance sees the same object.
        /// </summary>
        public IColorInfo NoColorInfo
        {
            get { return _NoColorInfo; }
        }

        /// <summary>
        /// Resolves a string to an IColorInfo. It tries "No Color" first, then
        /// Office2007StandardColors, DotNetColors and Office2007ThemeColors in that order, and
        /// returns the first list entry whose name or hex text matches. Otherwise it parses the
        /// last six characters as RRGGBB. Null, empty or unparsable input gives _NoColorInfo.
        /// </summary>
        public static IColorInfo GetColorInfo(string colorString)
        {

            if (string.IsNullOrEmpty(colorString))
            {
                return ColorPicker._NoColorInfo;
            }

            // A name matches without regard to case. Hex text must equal Color.ToString() exactly,
            // with or without the leading '#'. For example, "red", "#FFFF0000" and "FFFF0000" all
            // return the named "Red" entry of the standard list, because that list is searched
            // before DotNetColors.
            Func<Color, string, bool> isMatch = (color, colorName) => { return string.Compare(colorString, colorName, true) == 0 || color.ToString() == colorString || color.ToString().Replace("#", "") == colorString; };
            Func<IColorInfo, bool> match = colorInfo => { return isMatch(colorInfo.Color, colorInfo.ColorName); };

            // Checked first, so "No Color" or the transparent value's text (for example
            // "#00FFFFFF") returns the shared entry and not the matching DotNetColors entry.
            if (match(_NoColorInfo)) return ColorPicker._NoColorInfo;

            foreach (var ci in ColorPicker.Office2007StandardColors)
                if (match(ci))
                    return ci;

            // Searched before the theme lists, so "#FFFFFFFF" returns the DotNetColors entry named
            // "White" rather than the theme entry "White, Background 1".
            foreach (var ci in ColorPicker.DotNetColors)
                if (match(ci))
                    return ci;

            // Only the Office2007ThemeColors lists are searched; strings that match only the
            // Office2003 lists reach the hex parse below.
            foreach (var tci in ColorPicker.Office2007ThemeColors)
                foreach (var ci in tci.Colors)
                    if (match(ci))
                        return ci;

            // Reached when no list entry matches, for example with lower-case hex, which does not
            // equal ToString's upper-case output. "#ffff0000" skips every list and is parsed here
            // into a new, unnamed ColorInfo.
            try
            {
                // Takes only the last six characters, so any alpha prefix is dropped. For example,
                // "#80FF0000" gives R = FF, G = 00 and B = 00, an opaque colour.
                string red = colorString.Substring(colorString.Length - 6, 2);
                string green = colorString.Substring(colorString.Length - 4, 2);
                string blue = colorString.Substring(colorString.Length - 2, 2);

                // Non-hex characters make byte.Parse throw, and the catch then returns
                // _NoColorInfo.
                Color col = Color.FromRgb(byte.Parse(red, System.Globalization.NumberStyles.AllowHexSpecifier),
                                          byte.Parse(green, System.Globalization.NumberStyles.AllowHexSpecifier),
                                          byte.Parse(blue, System.Globalization.NumberStyles.AllowHexSpecifier));

                return new ColorInfo() { Color = col };
            }
            catch
            {
                // Also covers strings shorter than six characters, where Substring throws on a
                // negative start index.
                return ColorPicker._NoColorInfo;
            }

        }
    }
}

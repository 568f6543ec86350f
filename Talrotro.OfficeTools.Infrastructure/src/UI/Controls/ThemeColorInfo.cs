/*
 * Plain settable holder pairing a theme's name with its colour entries.
 */
using System.Collections.Generic;

namespace Talrotro.OfficeTools.Infrastructure.UI.Controls
{
    public class ThemeColorInfo : IThemeColorInfo
    {
        public string ThemeName { get; set; }
        public IEnumerable<IColorInfo> Colors { get; set; }
    }
}

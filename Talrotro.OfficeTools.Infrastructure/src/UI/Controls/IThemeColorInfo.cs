using System.Collections;
using System.Collections.Generic;

namespace Talrotro.OfficeTools.Infrastructure.UI.Controls
{
    /// <summary>
    /// A named theme together with its colour entries; the sequence may be enumerated more than
    /// once by palette UIs.
    /// </summary>
    public interface IThemeColorInfo
    {
        /// <summary>
        /// Name of the theme color.
        /// </summary>
        string ThemeName { get; }

        /// <summary>
        /// Collections of color objects to represent colors in the default
        /// or user foreground color palette.
        /// </summary>
        IEnumerable<IColorInfo> Colors { get; }
    }
}

/*
 * Holds a WPF color together with a display name for it.
 */
using System.Windows.Media;

namespace Talrotro.OfficeTools.Infrastructure.UI.Controls
{
    public class ColorInfo: IColorInfo
    {
        public Color Color { get; set; }
        public string ColorName { get; set; }
    }
}

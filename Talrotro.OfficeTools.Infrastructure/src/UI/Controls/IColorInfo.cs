/*
 * Contract that pairs a WPF media Color with its name.
 */
using System.Windows.Media;

namespace Talrotro.OfficeTools.Infrastructure.UI.Controls
{
    public interface IColorInfo
    {
        Color Color { get; }

        string ColorName { get; }
    }
}

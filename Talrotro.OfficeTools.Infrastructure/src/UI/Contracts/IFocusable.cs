/*
 * Contract for a view that exposes its focused WPF element and can apply keyboard focus.
 */
using System.Windows;

namespace Talrotro.OfficeTools.Infrastructure.UI.Contracts
{
    public interface IFocusable
    {
        FrameworkElement FocusedElement { get; }
        void ApplyKeyboardFocus();
        bool IsFocused { get; }
    }
}

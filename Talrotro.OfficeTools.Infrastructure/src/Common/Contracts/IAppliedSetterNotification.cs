/*
 * Contract with a single parameterless notification method, OnAppliedSetter.
 */
namespace Talrotro.OfficeTools.Infrastructure.Common.Contracts
{
    public interface IAppliedSetterNotification
    {
        void OnAppliedSetter();
    }
}

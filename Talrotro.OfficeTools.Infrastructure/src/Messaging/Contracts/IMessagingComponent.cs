/*
 * Contract for a component that holds a settable IMessageChannel.
 */
namespace Talrotro.OfficeTools.Infrastructure.Messaging.Contracts
{
    public interface IMessagingComponent
    {
        IMessageChannel MessageChannel { get; set; }
    }
}

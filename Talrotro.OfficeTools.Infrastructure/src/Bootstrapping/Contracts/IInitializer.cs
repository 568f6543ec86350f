/*
 * Contract for startup code that Bootstrapper calls with the newly built container.
 */
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;


namespace Talrotro.OfficeTools.Infrastructure.Bootstrapping.Contracts
{
    public interface IInitializer
    {
        void Initialize(IContainer container);
    }
}

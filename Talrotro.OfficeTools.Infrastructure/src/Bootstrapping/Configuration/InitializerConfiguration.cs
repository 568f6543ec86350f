/*
 * Configuration entry for one initializer type. It adds nothing to TypeConfiguration, and
 * Bootstrapper builds each entry into an IInitializer.
 */
using Talrotro.OfficeTools.Infrastructure.Bootstrapping.Contracts;
using Talrotro.OfficeTools.Infrastructure.Common.Configuration;
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;

namespace Talrotro.OfficeTools.Infrastructure.Bootstrapping.Configuration
{
    public class InitializerConfiguration : TypeConfiguration
    {
    }
}

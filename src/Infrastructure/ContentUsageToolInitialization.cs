/*
 * Registers the analyzer with the service container during site start-up, after the framework's
 * core initialization module.
 */
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using Raltario.AdminTools.ContentUsage.Services;

namespace Raltario.AdminTools.ContentUsage.Infrastructure
{
    [InitializableModule]
    [ModuleDependency(typeof(InitializationModule))]
    public class ContentUsageToolInitialization : IConfigurableModule
    {
        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            // Scoped lifetime gives one analyzer per scope, and the controller receives it through
            // its constructor.
            context.Services.AddScoped<IContentUsageAnalyzer, DefaultContentUsageAnalyzer>();
        }

        public void Initialize(InitializationEngine context)
        { }

        public void Uninitialize(InitializationEngine context)
        { }
    }
}

// Stand-in for the ABP packages that are not served here (Volo.Abp.Ddd.Application, Volo.Abp.Guids,
// Volo.Abp.MultiTenancy, Volo.Abp.Ddd.Domain, Volo.Abp.EventBus.RabbitMq): only the members this
// project calls, written from its callers.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.Application
{
    /// <summary>
    /// Volo.Abp.Core injects no properties, so application services are re-registered through a
    /// factory that hands them the lazy service provider.
    /// </summary>
    public class AbpDddApplicationModule : AbpModule
    {
        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            for (var i = 0; i < services.Count; i++)
            {
                var type = services[i].ImplementationType;
                if (type == null || !typeof(ApplicationService).IsAssignableFrom(type))
                {
                    continue;
                }

                services[i] = new ServiceDescriptor(services[i].ServiceType, provider =>
                {
                    var service = (ApplicationService)ActivatorUtilities.CreateInstance(provider, type);
                    service.LazyServiceProvider = provider.GetRequiredService<IAbpLazyServiceProvider>();
                    return service;
                }, services[i].Lifetime);
            }
        }
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService
    {
    }

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; } = default!;

        protected IGuidGenerator GuidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();

        protected ILogger Logger => LazyServiceProvider.LazyGetService<ILoggerFactory>()?.CreateLogger(GetType().FullName!)
            ?? NullLogger.Instance;
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class SimpleGuidGenerator : IGuidGenerator, ISingletonDependency
    {
        public Guid Create() => Guid.NewGuid();
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface ICurrentTenant
    {
        Guid? Id { get; }

        string? Name { get; }
    }

    /// <summary>The host runs with no tenant.</summary>
    public class CurrentTenant : ICurrentTenant, ISingletonDependency
    {
        public Guid? Id => null;

        public string? Name => null;
    }
}

namespace Volo.Abp.Domain.Entities
{
    public abstract class Entity<TKey>
    {
        public virtual TKey Id { get; protected set; } = default!;

        protected Entity()
        {
        }

        protected Entity(TKey id)
        {
            Id = id;
        }
    }
}

namespace Volo.Abp.EventBus.RabbitMq
{
    /// <summary>Nothing in this code publishes or handles an event, so it registers nothing.</summary>
    public class AbpEventBusRabbitMqModule : AbpModule
    {
    }
}

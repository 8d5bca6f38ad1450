/*
 * Declares the application module, depending on the domain, contracts, DDD application and
 * RabbitMQ event bus modules, and registers no extra services.
 */
using Volo.Abp.Application;
using Volo.Abp.EventBus.RabbitMq;
using Volo.Abp.Modularity;

namespace GARDENOR.LIS.AntiCorruption;

[DependsOn(
    typeof(AntiCorruptionDomainModule),
    typeof(AntiCorruptionApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpEventBusRabbitMqModule)
)]
public class AntiCorruptionApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
    }
}

/*
 * ABP module that registers the localization services the adapters' string localizers are resolved
 * from.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;

namespace GARDENOR.LIS.AntiCorruption;

public class AntiCorruptionDomainModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddLocalization();
    }
}

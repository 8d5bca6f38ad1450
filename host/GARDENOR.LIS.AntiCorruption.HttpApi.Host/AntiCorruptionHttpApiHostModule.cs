/*
 * Hosts the anti-corruption application over HTTP: the module registers AntiCorruptionDbContext on
 * SQLite with the Default connection string and, at startup, creates its database schema when it
 * is absent.
 */
using CureMedLISv2.Data.EntityService;
using GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Volo.Abp;
using Volo.Abp.Modularity;

namespace GARDENOR.LIS.AntiCorruption;

[DependsOn(typeof(AntiCorruptionApplicationModule), typeof(LisStandInModule))]
public class AntiCorruptionHttpApiHostModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var configuration = context.Services.GetConfiguration();
        context.Services.AddDbContext<AntiCorruptionDbContext>(o => o.UseSqlite(configuration.GetConnectionString("Default")));
    }

    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        // AddDbContext registers the context as scoped, so it is resolved from a created scope
        // rather than from the root provider.
        using var scope = context.ServiceProvider.CreateScope();
        scope.ServiceProvider.GetRequiredService<AntiCorruptionDbContext>().Database.EnsureCreated();
    }
}

/*
 * InitializeAsync boots the host from appsettings.json, with the Default connection string pointed
 * at this instance's temporary file, and opens the one scope that Get and Lis resolve from, so
 * neither works before it runs. DisposeAsync releases the scope, the host and the pooled
 * connections in that order, then deletes the file.
 */
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;

namespace GARDENOR.LIS.AntiCorruption.Tests;

/// <summary>
/// Boots the host module (the same module graph as the start) on a temporary SQLite file and a
/// fresh LIS stand-in for each test.
/// </summary>
public abstract class AntiCorruptionTestBase : IAsyncLifetime
{
    private readonly string _databaseFile = Path.Combine(Path.GetTempPath(), $"anticorruption-{Guid.NewGuid():N}.db");
    private IAbpApplicationWithInternalServiceProvider _application = null!;
    private IServiceScope _scope = null!;

    protected IUnitOfWork Lis => Get<IUnitOfWork>();

    protected T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("Abp__Telemetry__IsEnabled", "false");
        var configuration = new ConfigurationBuilder()
            .AddJsonFile("appsettings.json")
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:Default"] = $"Data Source={_databaseFile}" })
            .Build();
        _application = await AbpApplicationFactory.CreateAsync<AntiCorruptionHttpApiHostModule>(options =>
        {
            options.Services.ReplaceConfiguration(configuration);
            options.Services.AddLogging();
        });
        await _application.InitializeAsync();
        _scope = _application.ServiceProvider.CreateScope();
    }

    public async Task DisposeAsync()
    {
        _scope.Dispose();
        await _application.ShutdownAsync();
        _application.Dispose();
        // SQLite connection pooling can keep the file open after shutdown, so clearing the pools
        // first lets File.Delete remove it.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(_databaseFile);
    }
}

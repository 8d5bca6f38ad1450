/*
 * Builds the ABP module tree rooted at the host module, initializes it with the app's services,
 * maps the automatic API routes and runs.
 */
using GARDENOR.LIS.AntiCorruption;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;

var builder = WebApplication.CreateBuilder(args);
await builder.Services.AddApplicationAsync<AntiCorruptionHttpApiHostModule>();

var app = builder.Build();
await app.Services.GetRequiredService<IAbpApplicationWithExternalServiceProvider>().InitializeAsync(app.Services);
app.MapAutoApiRoutes();
await app.RunAsync();

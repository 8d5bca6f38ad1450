/*
 * Returns a configuration value for a key. IConfigurationCoreService is resolved lazily on each
 * call through ABP's LazyServiceProvider instead of through constructor injection. A null value
 * becomes a failed result with a localized message that includes the key.
 */
using FluentResults;
using gardenor.lims;
using GARDENOR.Common.ServiceContracts.Configuration;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;

namespace GARDENOR.LIS.AntiCorruption.Services;

public class ConfigurationAppService : ApplicationService, IConfigurationAppService
{
  private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

  public ConfigurationAppService(IStringLocalizer<AntiCorruptionResource> localizer)
  {
    _localizer = localizer;
  }

  public async Task<ResultDto<string>> GetConfigurationAsync(string key)
  {
    var configurationService = LazyServiceProvider.LazyGetRequiredService<IConfigurationCoreService>();
    var result = await configurationService.GetConfigurationValueAsync(key);

    // Only a null value counts as missing. Any non-null string is returned as a success.
    if (result is null)
    {
      return Result.Fail<string>(_localizer["Configuration:ConfigurationValueIsNull", key])
        .ToResultDto();
    }

    return Result.Ok(result).ToResultDto();
  }
}

/*
 * Declares an ABP module with no configuration of its own.
 */
using Volo.Abp.Modularity;

namespace GARDENOR.LIS.AntiCorruption;

public class AntiCorruptionApplicationContractsModule : AbpModule
{
}

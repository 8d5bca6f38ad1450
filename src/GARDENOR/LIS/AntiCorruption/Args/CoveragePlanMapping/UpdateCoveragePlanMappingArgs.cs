/*
 * Carries the single value CoveragePlanMappingManager.UpdateAsync writes over an existing mapping:
 * its external code.
 */
namespace GARDENOR.LIS.AntiCorruption.Args.CoveragePlanMapping;

public class UpdateCoveragePlanMappingArgs
{
    public string ExternalCoveragePlanCode { get; set; } = string.Empty;
}

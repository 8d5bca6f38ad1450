/*
 * Carries the values CoveragePlanMappingManager.CreateAsync copies into a new coverage plan
 * mapping entity, keyed by the given Id.
 */
namespace GARDENOR.LIS.AntiCorruption.Args.CoveragePlanMapping;

public class CreateCoveragePlanMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalCoveragePlanId { get; set; }
    public string ExternalCoveragePlanCode { get; set; } = string.Empty;
    public int LisPricePlanId { get; set; }
}

/*
 * Describes a coverage plan mapping; the read type inherits the creation fields and adds the
 * mapping's own Id.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs.CoveragePlanMapping;

public class CreateCoveragePlanMappingDto
{
    public Guid ExternalCoveragePlanId { get; set; }

    public string ExternalCoveragePlanCode { get; set; } = string.Empty;

    public int LisPricePlanId { get; set; }
}

public class CoveragePlanMappingDto : CreateCoveragePlanMappingDto
{
    public Guid Id { get; set; }
}

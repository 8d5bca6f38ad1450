/*
 * Carries the stored service mapping fields without the entity's own Id: external id and code, Lis
 * His code and analysis id.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs.ExternalServiceMapping;

public class ExternalServiceMappingDto
{
    public Guid ExternalServiceId { get; set; }

    public string ExternalServiceCode { get; set; } = string.Empty;

    public string LisAnalysisHisCode { get; set; } = string.Empty;

    public int LisAnalysisId { get; set; }
}

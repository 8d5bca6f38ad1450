/*
 * Carries the four values ExternalServiceMappingManager.UpdateAsync writes over an existing
 * service mapping, its external service id included.
 */
namespace GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;

public class UpdateExternalServiceMappingArgs
{
    public Guid ExternalServiceId { get; set; }
    public string ExternalServiceCode { get; set; } = string.Empty;
    public string LisAnalysisHisCode { get; set; } = string.Empty;
    public int LisAnalysisId { get; set; }
}

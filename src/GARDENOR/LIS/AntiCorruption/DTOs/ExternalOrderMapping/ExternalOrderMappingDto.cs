/*
 * Mirrors ExternalOrderMappingEntity field for field, including the tenant id and the creation and
 * modification times, so a stored order mapping fits it without loss.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs.ExternalOrderMapping;

public class ExternalOrderMappingDto
{
    public Guid Id { get; set; }

    public Guid? TenantId { get; set; }

    public Guid ExternalOrderId { get; set; }

    public string ExternalOrderCode { get; set; } = string.Empty;

    public long LisVisitId { get; set; }

    public string LisVisitHisCode { get; set; } = string.Empty;

    public DateTime CreationTime { get; set; }

    public DateTime? LastModificationTime { get; set; }
}

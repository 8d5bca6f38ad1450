/*
 * Stores one link between an external service id and code and a Lis analysis, held both as an int
 * id and as a His code string.
 */
using Volo.Abp.Domain.Entities;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class ExternalServiceMappingEntity : Entity<Guid>
{
    public Guid ExternalServiceId { get; set; }
    public string ExternalServiceCode { get; set; } = string.Empty;
    public string LisAnalysisHisCode { get; set; } = string.Empty;
    public int LisAnalysisId { get; set; }

    protected ExternalServiceMappingEntity()
    {
    }

    public ExternalServiceMappingEntity(Guid id)
        : base(id)
    {
    }
}

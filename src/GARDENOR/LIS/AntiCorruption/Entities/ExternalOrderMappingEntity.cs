/*
 * Stores one link between an external order id and code and a Lis visit id and His code. It also
 * records the tenant the mapping was created under and its creation time, which
 * ExternalOrderMappingManager.CreateAsync sets, and a nullable last modification time.
 */
using Volo.Abp.Domain.Entities;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class ExternalOrderMappingEntity : Entity<Guid>
{
    public Guid? TenantId { get; set; }
    public Guid ExternalOrderId { get; set; }
    public string ExternalOrderCode { get; set; } = string.Empty;
    public long LisVisitId { get; set; }
    public string LisVisitHisCode { get; set; } = string.Empty;
    public DateTime CreationTime { get; set; }
    public DateTime? LastModificationTime { get; set; }

    protected ExternalOrderMappingEntity()
    {
    }

    public ExternalOrderMappingEntity(Guid id)
        : base(id)
    {
    }
}

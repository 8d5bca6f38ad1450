/*
 * Stores one link between an external branch id and code and a Lis branch id, under its own Guid
 * key; the managers create rows through the Guid constructor.
 */
using Volo.Abp.Domain.Entities;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class BranchMappingEntity : Entity<Guid>
{
    public Guid ExternalBranchId { get; set; }
    public string ExternalBranchCode { get; set; } = string.Empty;
    public int LisBranchId { get; set; }

    protected BranchMappingEntity()
    {
    }

    public BranchMappingEntity(Guid id)
        : base(id)
    {
    }
}

/*
 * Stores one link between an external coverage plan id and code and a Lis price plan id; the
 * managers build new rows through the public Guid constructor.
 */
using Volo.Abp.Domain.Entities;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class CoveragePlanMappingEntity : Entity<Guid>
{
    public Guid ExternalCoveragePlanId { get; set; }
    public string ExternalCoveragePlanCode { get; set; } = string.Empty;
    public int LisPricePlanId { get; set; }

    protected CoveragePlanMappingEntity()
    {
    }

    public CoveragePlanMappingEntity(Guid id)
        : base(id)
    {
    }
}

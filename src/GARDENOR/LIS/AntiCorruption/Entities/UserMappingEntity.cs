/*
 * Stores one link between an external user id and code and a Lis user id, under its own Guid key.
 */
using Volo.Abp.Domain.Entities;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class UserMappingEntity : Entity<Guid>
{
    public Guid ExternalUserId { get; set; }
    public string ExternalUserCode { get; set; } = string.Empty;
    public int LisUserId { get; set; }

    protected UserMappingEntity()
    {
    }

    public UserMappingEntity(Guid id)
        : base(id)
    {
    }
}

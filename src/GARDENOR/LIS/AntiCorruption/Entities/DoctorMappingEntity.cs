/*
 * Stores one link between an external doctor id, a nullable external code and a Lis doctor id,
 * under its own Guid key.
 */
using Volo.Abp.Domain.Entities;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class DoctorMappingEntity : Entity<Guid>
{
    public Guid ExternalDoctorId { get; set; }
    public string? ExternalDoctorCode { get; set; }
    public int LisDoctorId { get; set; }

    protected DoctorMappingEntity()
    {
    }

    public DoctorMappingEntity(Guid id)
        : base(id)
    {
    }
}

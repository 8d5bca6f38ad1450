/*
 * Stores one link between an external patient id and code and a Lis patient, held both as an int
 * id and as a His code.
 */
using Volo.Abp.Domain.Entities;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class PatientMappingEntity : Entity<Guid>
{
    public Guid ExternalPatientId { get; set; }
    public string ExternalPatientCode { get; set; } = string.Empty;
    public int LisPatientId { get; set; }
    public string LisPatientHisCode { get; set; } = string.Empty;

    protected PatientMappingEntity()
    {
    }

    public PatientMappingEntity(Guid id)
        : base(id)
    {
    }
}

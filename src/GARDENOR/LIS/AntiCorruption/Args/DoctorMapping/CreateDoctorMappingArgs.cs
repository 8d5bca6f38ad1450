/*
 * Carries the values DoctorMappingManager.CreateAsync copies into a new doctor mapping, whose
 * external code may be null.
 */
namespace GARDENOR.LIS.AntiCorruption.Args.DoctorMapping;

public class CreateDoctorMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalDoctorId { get; set; }
    public string? ExternalDoctorCode { get; set; }
    public int LisDoctorId { get; set; }
}

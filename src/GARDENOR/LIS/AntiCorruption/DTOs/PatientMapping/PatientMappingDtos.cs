/*
 * Describes a patient mapping; only the read type carries the Lis His code, though
 * CreatePatientMappingArgs includes it.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs.PatientMapping;

public class CreatePatientMappingDto
{
    public Guid ExternalPatientId { get; set; }

    public string ExternalPatientCode { get; set; } = string.Empty;

    public int LisPatientId { get; set; }
}

public class PatientMappingDto : CreatePatientMappingDto
{
    public string LisPatientHisCode { get; set; } = string.Empty;
}

/*
 * Carries the new mapping's Id, the external patient id and code, and the Lis patient id and His
 * code they link to.
 */
namespace GARDENOR.LIS.AntiCorruption.Args.PatientMapping;

public class CreatePatientMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalPatientId { get; set; }
    public string ExternalPatientCode { get; set; } = string.Empty;
    public int LisPatientId { get; set; }
    public string LisPatientHisCode { get; set; } = string.Empty;
}

/*
 * Carries replacement values for the external code and the Lis patient id and His code; the
 * external patient id is not among them.
 */
namespace GARDENOR.LIS.AntiCorruption.Args.PatientMapping;

public class UpdatePatientMappingArgs
{
    public string ExternalPatientCode { get; set; } = string.Empty;
    public int LisPatientId { get; set; }
    public string LisPatientHisCode { get; set; } = string.Empty;
}

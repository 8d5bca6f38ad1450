/*
 * Describes an external patient and the results of creating and updating it on the Lis side. The
 * two results name the same values differently: the create result uses LisPatientId and
 * LisPatientHISCode, the update result PatientId and HISCode, and only the update result carries a
 * message.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs;

public class ExternalPatientDto
{
    public Guid ExternalPatientId { get; set; }

    public string ExternalPatientCode { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;
}

public class CreatePatientResultDto
{
    public bool Success { get; set; }

    public int LisPatientId { get; set; }

    public string LisPatientHISCode { get; set; } = string.Empty;
}

public class UpdatePatientResultDto
{
    public bool Success { get; set; }

    public int PatientId { get; set; }

    public string HISCode { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;
}

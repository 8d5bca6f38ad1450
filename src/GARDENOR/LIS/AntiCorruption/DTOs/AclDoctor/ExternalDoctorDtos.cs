/*
 * Describes an external doctor for create and update; the update type adds nothing, so both carry
 * the same three fields.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs.AclDoctor;

public class CreateExternalDoctorDto
{
    public Guid ExternalDoctorId { get; set; }

    public string? ExternalDoctorCode { get; set; }

    public string Name { get; set; } = string.Empty;
}

public class UpdateExternalDoctorDto : CreateExternalDoctorDto
{
}

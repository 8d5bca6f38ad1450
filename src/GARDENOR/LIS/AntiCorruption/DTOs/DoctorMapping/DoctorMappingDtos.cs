/*
 * Describes a doctor mapping with a nullable external code; DoctorMappingDto adds no fields to the
 * create shape.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs.DoctorMapping;

public class CreateDoctorMappingDto
{
    public Guid ExternalDoctorId { get; set; }

    public string? ExternalDoctorCode { get; set; }

    public int LisDoctorId { get; set; }
}

public class DoctorMappingDto : CreateDoctorMappingDto
{
}

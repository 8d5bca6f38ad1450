/*
 * Describes a branch mapping; BranchMappingDto inherits every create field and, unlike the
 * coverage plan mapping DTO, adds no Id.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs.BranchMapping;

public class CreateBranchMappingDto
{
    public Guid ExternalBranchId { get; set; }

    public string ExternalBranchCode { get; set; } = string.Empty;

    public int LisBranchId { get; set; }
}

public class BranchMappingDto : CreateBranchMappingDto
{
}

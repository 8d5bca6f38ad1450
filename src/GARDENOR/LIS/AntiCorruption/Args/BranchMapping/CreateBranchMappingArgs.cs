/*
 * Holds the data for creating a mapping between an external branch and a LIS branch id.
 */
namespace GARDENOR.LIS.AntiCorruption.Args.BranchMapping;

public class CreateBranchMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalBranchId { get; set; }
    public string ExternalBranchCode { get; set; } = string.Empty;
    public int LisBranchId { get; set; }
}

/*
 * Holds branch payloads: an external branch with its optional insurance provider and coverage
 * plan, a create result carrying the Lis branch id, and a request to sync a branch's coverage
 * plans. The sync result inherits the create result's success flag and branch id and adds linked,
 * unlinked and skipped counts.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs;

public class ExternalBranchDto
{
    public Guid ExternalBranchId { get; set; }

    public string ExternalBranchCode { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public Guid? ExternalInsuranceProviderId { get; set; }

    public Guid? ExternalCoveragePlanId { get; set; }
}

public class CreateBranchResultDto
{
    public bool Success { get; set; }

    public int LisBranchId { get; set; }
}

public class SyncBranchCoveragePlansDto
{
    public Guid ExternalBranchId { get; set; }

    public List<Guid>? ExternalCoveragePlanIds { get; set; }
}

public class SyncBranchCoveragePlansResultDto : CreateBranchResultDto
{
    public int LinkedCount { get; set; }

    public int UnlinkedCount { get; set; }

    public int SkippedCount { get; set; }
}

/*
 * Holds coverage plan payloads: the external plan with its optional insurance provider, Lis
 * company and allowed branch ids, plus create and update results carrying the Lis price plan id.
 * The service price sync sends full entries for upserts and bare keys for deletes, since
 * ExternalCoveragePlanServiceDto extends the plan-and-service key with patient and coverage
 * prices.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs.CoveragePlanMapping;

public class ExternalCoveragePlanDto
{
    public Guid ExternalCoveragePlanId { get; set; }

    public string ExternalCoveragePlanCode { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public Guid? ExternalInsuranceProviderId { get; set; }

    public int? LisInsuranceCompanyId { get; set; }

    public List<Guid>? AllowedBranches { get; set; }
}

public class CreateCoveragePlanResultDto
{
    public bool Success { get; set; }

    public int LisPricePlanId { get; set; }
}

/// <summary>
/// Inherits the create result unchanged, so updates report the same success flag and Lis price plan
/// id.
/// </summary>
public class UpdateCoveragePlanResultDto : CreateCoveragePlanResultDto
{
}

public class ExternalCoveragePlanServiceKeyDto
{
    public Guid ExternalCoveragePlanId { get; set; }

    public Guid ExternalServiceId { get; set; }
}

public class ExternalCoveragePlanServiceDto : ExternalCoveragePlanServiceKeyDto
{
    public decimal PatientPrice { get; set; }

    public decimal CoveragePrice { get; set; }
}

public class SyncCoveragePlanServicesDto
{
    public List<ExternalCoveragePlanServiceDto>? Upserts { get; set; }

    public List<ExternalCoveragePlanServiceKeyDto>? Deletes { get; set; }

    /// <summary>
    /// Plan ids named for reconciliation, listed apart from the explicit upserts and deletes.
    /// </summary>
    public List<Guid>? ReconcileCoveragePlanIds { get; set; }
}

public class SyncCoveragePlanServicesResultDto
{
    public bool Success { get; set; }

    public int AddedCount { get; set; }

    public int UpdatedCount { get; set; }

    public int DeletedCount { get; set; }

    /// <summary>
    /// Reports added, updated, deleted and skipped counts separately, with a success flag beside
    /// them.
    /// </summary>
    public int SkippedCount { get; set; }
}

/*
 * Holds visit payloads between the external ordering side and the Lis: creating a visit from an
 * external order, adding services to an order, checking that services are priced for a branch,
 * sample ids, cancelling analyses, suspending, printing reports and reading per-analysis results.
 * Services are named by id in OrderServiceDto, while cancellation, suspension and printing also
 * use service codes.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs;

public class OrderServiceDto
{
    public Guid ServiceId { get; set; }

    /// <summary>
    /// Defaults to 1, so an entry built without a count stands for a single unit of the service.
    /// </summary>
    public int Count { get; set; } = 1;
}

public class ExternalVisitDto
{
    public Guid ExternalOrderId { get; set; }

    public string ExternalOrderCode { get; set; } = string.Empty;

    public string PatientCode { get; set; } = string.Empty;

    public Guid BranchId { get; set; }

    /// <summary>
    /// Doctor and coverage plan are optional, unlike the branch, which is always a plain Guid.
    /// </summary>
    public Guid? DoctorId { get; set; }

    public Guid? CoveragePlanId { get; set; }

    /// <summary>
    /// Starts empty, so a visit built without services holds an empty list rather than null.
    /// </summary>
    public List<OrderServiceDto> Services { get; set; } = new();
}

public class ExternalLisVisitServiceDto
{
    public long LisVisitId { get; set; }

    /// <summary>
    /// Nullable here, although ExternalOrderMappingEntity stores LisVisitHisCode as a non-null
    /// string.
    /// </summary>
    public string? LisVisitHisCode { get; set; }
}

public class AddOrderServicesDto
{
    public Guid OrderId { get; set; }

    public string OrderCode { get; set; } = string.Empty;

    public Guid BranchId { get; set; }

    public List<OrderServiceDto> Services { get; set; } = new();
}

public class CheckServicesValidityDto
{
    public Guid BranchId { get; set; }

    public List<OrderServiceDto> Services { get; set; } = new();
}

public class ServiceValidityDto
{
    public Guid ServiceId { get; set; }

    public string? ServiceName { get; set; }

    public bool IsPriced { get; set; }
}

public class CheckServicesValidityResultDto
{
    /// <summary>
    /// Overall verdict, given beside the per-service IsPriced flags and the price plan the check
    /// used.
    /// </summary>
    public bool IsValid { get; set; }

    public int EffectivePricePlanId { get; set; }

    public string EffectivePricePlanName { get; set; } = string.Empty;

    public List<ServiceValidityDto> Services { get; set; } = new();
}

public class ExternalOrderDto
{
    public Guid OrderId { get; set; }

    public string OrderCode { get; set; } = string.Empty;
}

/// <summary>
/// Adds no fields to ExternalOrderDto, so the order is named by its id and code alone.
/// </summary>
public class VisitSampleIdDto : ExternalOrderDto
{
}

public class VisitSampleResultDto
{
    public List<string> SampleIds { get; set; } = new();
}

public class ExternalCancelVisitAnalysisDto
{
    public string ExternalOrderCode { get; set; } = string.Empty;

    /// <summary>
    /// Services to cancel are named by code, and the list may be null.
    /// </summary>
    public List<string>? CanceledServices { get; set; }
}

public class CancelVisitAnalysisResultDto
{
    public bool Success { get; set; }

    public string? ErrorMessage { get; set; }
}

public class SuspendVisitDto
{
    public string OrderCode { get; set; } = string.Empty;

    public List<Guid> ServiceIds { get; set; } = new();

    /// <summary>
    /// Services may be named by id and by code at once; both lists start empty.
    /// </summary>
    public List<string> ServiceCodes { get; set; } = new();
}

public class ExternalPrintReportDto
{
    public string OrderCode { get; set; } = string.Empty;

    /// <summary>
    /// May be null, unlike the suspension lists, which start empty.
    /// </summary>
    public List<string>? ServiceCodes { get; set; }
}

public class VisitAnalysisTestResultDto
{
    public string AnalysisCode { get; set; } = string.Empty;

    public string AnalysisName { get; set; } = string.Empty;

    /// <summary>
    /// Status, result and unit are plain strings that default to empty.
    /// </summary>
    public string Status { get; set; } = string.Empty;

    public string Result { get; set; } = string.Empty;

    public string Unit { get; set; } = string.Empty;
}

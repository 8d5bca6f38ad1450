/*
 * Holds payloads for adding and updating an external service and for syncing default price plan
 * prices. An add names the service by a His code and returns the Lis analysis id, while an update
 * names it by ServiceCode; both may list child service ids. The price sync carries one patient
 * price per service id.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs.ExternalServiceMapping;

public class AddExternalServiceDto
{
    public Guid ServiceId { get; set; }

    public string ServiceName { get; set; } = string.Empty;

    public string ServiceHisCode { get; set; } = string.Empty;

    public List<Guid>? ChildServiceIds { get; set; }
}

public class AddExternalServiceResultDto
{
    public int LisAnalysisId { get; set; }
}

public class UpdateExternalServiceDto
{
    public Guid ServiceId { get; set; }

    public string ServiceName { get; set; } = string.Empty;

    public string ServiceCode { get; set; } = string.Empty;

    public List<Guid>? ChildServiceIds { get; set; }
}

public class DefaultPricePlanServicePriceDto
{
    public Guid ServiceId { get; set; }

    public decimal PatientPrice { get; set; }
}

public class SyncDefaultPricePlanPricesDto
{
    public List<DefaultPricePlanServicePriceDto>? Services { get; set; }
}

public class SyncDefaultPricePlanPricesResultDto
{
    public int Added { get; set; }

    public int Updated { get; set; }

    /// <summary>
    /// Counts of prices added, updated and skipped by a default price plan sync.
    /// </summary>
    public int Skipped { get; set; }
}

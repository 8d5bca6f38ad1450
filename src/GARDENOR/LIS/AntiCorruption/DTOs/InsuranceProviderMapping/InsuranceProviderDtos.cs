/*
 * Describes an external insurance provider and the result of creating or updating it on the Lis
 * side; the update result inherits the create result's success flag and company id unchanged.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs.InsuranceProviderMapping;

public class ExternalInsuranceProviderDto
{
    public Guid ExternalInsuranceProviderId { get; set; }

    public string ExternalInsuranceProviderCode { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;
}

public class CreateInsuranceProviderResultDto
{
    public bool Success { get; set; }

    public int LisInsuranceCompanyId { get; set; }
}

public class UpdateInsuranceProviderResultDto : CreateInsuranceProviderResultDto
{
}

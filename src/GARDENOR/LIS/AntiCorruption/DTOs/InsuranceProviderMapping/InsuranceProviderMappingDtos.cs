/*
 * Describes an insurance provider mapping; the read type extends the create fields with the
 * mapping's own Id.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs.InsuranceProviderMapping;

public class CreateInsuranceProviderMappingDto
{
    public Guid ExternalInsuranceProviderId { get; set; }

    public string ExternalInsuranceProviderCode { get; set; } = string.Empty;

    public int LisInsuranceCompanyId { get; set; }
}

public class InsuranceProviderMappingDto : CreateInsuranceProviderMappingDto
{
    public Guid Id { get; set; }
}

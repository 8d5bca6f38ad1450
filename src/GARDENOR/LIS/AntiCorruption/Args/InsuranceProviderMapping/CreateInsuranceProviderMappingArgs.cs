/*
 * Carries the new mapping's Id, the external insurance provider id and code, and the Lis insurance
 * company id they link to.
 */
namespace GARDENOR.LIS.AntiCorruption.Args.InsuranceProviderMapping;

public class CreateInsuranceProviderMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalInsuranceProviderId { get; set; }
    public string ExternalInsuranceProviderCode { get; set; } = string.Empty;
    public int LisInsuranceCompanyId { get; set; }
}

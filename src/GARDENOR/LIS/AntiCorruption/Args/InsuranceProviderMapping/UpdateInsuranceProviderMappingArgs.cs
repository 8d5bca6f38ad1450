/*
 * Carries the only field an insurance provider mapping update supplies: the external code.
 */
namespace GARDENOR.LIS.AntiCorruption.Args.InsuranceProviderMapping;

public class UpdateInsuranceProviderMappingArgs
{
    public string ExternalInsuranceProviderCode { get; set; } = string.Empty;
}

/*
 * Stores one link between an external insurance provider id and code and a Lis insurance company
 * id, under its own Guid key.
 */
using Volo.Abp.Domain.Entities;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class InsuranceProviderMappingEntity : Entity<Guid>
{
    public Guid ExternalInsuranceProviderId { get; set; }
    public string ExternalInsuranceProviderCode { get; set; } = string.Empty;
    public int LisInsuranceCompanyId { get; set; }

    protected InsuranceProviderMappingEntity()
    {
    }

    public InsuranceProviderMappingEntity(Guid id)
        : base(id)
    {
    }
}

/*
 * Binds the shared lookup, insert and update logic of MappingManagerBase to insurance provider
 * mappings: each public method supplies a predicate on one column plus the value to name in the
 * failure message, and the base runs the query against AntiCorruptionDbContext. Registered through
 * ITransientDependency, so each resolution gets a new instance.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.InsuranceProviderMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public class InsuranceProviderMappingManager : MappingManagerBase<InsuranceProviderMappingEntity>, IInsuranceProviderMappingManager, ITransientDependency
{
    /// <summary>
    /// The two localization keys become the base's not-found and already-exists messages for every
    /// method here.
    /// </summary>
    public InsuranceProviderMappingManager(AntiCorruptionDbContext dbContext, IStringLocalizer<AntiCorruptionResource> localizer)
        : base(dbContext, localizer, "InsuranceProviderMapping:InsuranceProviderMappingNotFound", "InsuranceProviderMapping:InsuranceProviderMappingAlreadyExists")
    {
    }

    /// <summary>
    /// A miss reports the Guid searched for in the not-found message.
    /// </summary>
    public Task<Result<InsuranceProviderMappingEntity>> GetByExternalInsuranceProviderIdAsync(Guid externalInsuranceProviderId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalInsuranceProviderId == externalInsuranceProviderId, externalInsuranceProviderId, cancellationToken);

    public Task<Result<InsuranceProviderMappingEntity>> GetByExternalInsuranceProviderCodeAsync(string externalInsuranceProviderCode, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalInsuranceProviderCode == externalInsuranceProviderCode, externalInsuranceProviderCode, cancellationToken);

    public Task<Result<InsuranceProviderMappingEntity>> GetByLisInsuranceCompanyIdAsync(int lisInsuranceCompanyId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.LisInsuranceCompanyId == lisInsuranceCompanyId, lisInsuranceCompanyId, cancellationToken);

    /// <summary>
    /// The id comes from args, not generated here; only ExternalInsuranceProviderId is checked for
    /// duplicates, so a mapping with a new external id but an existing code or LIS company id is
    /// still inserted.
    /// </summary>
    public Task<Result<InsuranceProviderMappingEntity>> CreateAsync(CreateInsuranceProviderMappingArgs args, CancellationToken cancellationToken = default) =>
        InsertAsync(
            new InsuranceProviderMappingEntity(args.Id)
            {
                ExternalInsuranceProviderId = args.ExternalInsuranceProviderId,
                ExternalInsuranceProviderCode = args.ExternalInsuranceProviderCode,
                LisInsuranceCompanyId = args.LisInsuranceCompanyId,
            },
            x => x.ExternalInsuranceProviderId == args.ExternalInsuranceProviderId,
            args.ExternalInsuranceProviderId,
            cancellationToken);

    public Task<Result<InsuranceProviderMappingEntity>> UpdateAsync(Guid id, UpdateInsuranceProviderMappingArgs args, CancellationToken cancellationToken = default) =>
        UpdateByIdAsync(
            id,
            entity =>
            {
                // Only the code changes; an unknown id returns the not-found failure naming that
                // id, and nothing is saved.
                entity.ExternalInsuranceProviderCode = args.ExternalInsuranceProviderCode;
            },
            cancellationToken);
}

/*
 * Looks up, creates and updates coverage plan mappings through MappingManagerBase. It gives the
 * base class the db context, the localizer and the not-found and already-exists message keys.
 * Lookups hand FindAsync a one-column predicate with the searched value, for the external id, the
 * external code or the Lis price plan id. Creation hands InsertAsync the entity plus a predicate
 * and id on ExternalCoveragePlanId. An update passes the mapping's own Id and a callback that
 * edits the loaded entity.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.CoveragePlanMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public class CoveragePlanMappingManager : MappingManagerBase<CoveragePlanMappingEntity>, ICoveragePlanMappingManager, ITransientDependency
{
    public CoveragePlanMappingManager(AntiCorruptionDbContext dbContext, IStringLocalizer<AntiCorruptionResource> localizer)
        : base(dbContext, localizer, "CoveragePlanMapping:CoveragePlanMappingNotFound", "CoveragePlanMapping:CoveragePlanMappingAlreadyExists")
    {
    }

    public Task<Result<CoveragePlanMappingEntity>> GetByExternalCoveragePlanIdAsync(Guid externalCoveragePlanId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalCoveragePlanId == externalCoveragePlanId, externalCoveragePlanId, cancellationToken);

    public Task<Result<CoveragePlanMappingEntity>> GetByExternalCoveragePlanCodeAsync(string externalCoveragePlanCode, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalCoveragePlanCode == externalCoveragePlanCode, externalCoveragePlanCode, cancellationToken);

    public Task<Result<CoveragePlanMappingEntity>> GetByLisPricePlanIdAsync(int lisPricePlanId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.LisPricePlanId == lisPricePlanId, lisPricePlanId, cancellationToken);

    /// <summary>
    /// The predicate and id passed for the existence check cover ExternalCoveragePlanId only, so
    /// two mappings with the same code or price plan id are not kept apart by it.
    /// </summary>
    public Task<Result<CoveragePlanMappingEntity>> CreateAsync(CreateCoveragePlanMappingArgs args, CancellationToken cancellationToken = default) =>
        InsertAsync(
            new CoveragePlanMappingEntity(args.Id)
            {
                ExternalCoveragePlanId = args.ExternalCoveragePlanId,
                ExternalCoveragePlanCode = args.ExternalCoveragePlanCode,
                LisPricePlanId = args.LisPricePlanId,
            },
            x => x.ExternalCoveragePlanId == args.ExternalCoveragePlanId,
            args.ExternalCoveragePlanId,
            cancellationToken);

    /// <summary>
    /// Takes the mapping's own Guid Id, not the external plan id, and changes only the external
    /// code, so the external plan id and Lis price plan id keep their created values.
    /// </summary>
    public Task<Result<CoveragePlanMappingEntity>> UpdateAsync(Guid id, UpdateCoveragePlanMappingArgs args, CancellationToken cancellationToken = default) =>
        UpdateByIdAsync(
            id,
            entity =>
            {
                // Sole field written; an args object left at its default empty code makes the
                // stored code empty.
                entity.ExternalCoveragePlanCode = args.ExternalCoveragePlanCode;
            },
            cancellationToken);
}

/*
 * Looks up, creates and updates external service mappings through MappingManagerBase. It gives the
 * base class the db context, the localizer and the not-found and already-exists keys. Single
 * lookups hand FindAsync a one-column predicate and value, by external id or code or Lis analysis
 * id or His code. A batch lookup queries DbSet directly. Creation uses InsertAsync with a
 * predicate on ExternalServiceId, and updates pass the mapping's own Id and a callback to
 * UpdateByIdAsync.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public class ExternalServiceMappingManager : MappingManagerBase<ExternalServiceMappingEntity>, IExternalServiceMappingManager, ITransientDependency
{
    public ExternalServiceMappingManager(AntiCorruptionDbContext dbContext, IStringLocalizer<AntiCorruptionResource> localizer)
        : base(dbContext, localizer, "ExternalServiceMapping:ExternalServiceMappingNotFound", "ExternalServiceMapping:ExternalServiceMappingAlreadyExists")
    {
    }

    public Task<Result<ExternalServiceMappingEntity>> GetByExternalServiceIdAsync(Guid externalServiceId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalServiceId == externalServiceId, externalServiceId, cancellationToken);

    public Task<Result<ExternalServiceMappingEntity>> GetByExternalServiceCodeAsync(string externalServiceCode, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalServiceCode == externalServiceCode, externalServiceCode, cancellationToken);

    public Task<Result<ExternalServiceMappingEntity>> GetByLisAnalysisIdAsync(int lisAnalysisId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.LisAnalysisId == lisAnalysisId, lisAnalysisId, cancellationToken);

    public Task<Result<ExternalServiceMappingEntity>> GetByLisAnalysisHisCodeAsync(string lisAnalysisHisCode, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.LisAnalysisHisCode == lisAnalysisHisCode, lisAnalysisHisCode, cancellationToken);

    /// <summary>
    /// Loads every mapping whose external service id is in the list in one query, then checks the
    /// requested ids in order and fails on the first without a mapping. Example: for ids [A, B, C]
    /// with only A and C mapped, the query returns two rows, A passes, B fails with NotFound(B),
    /// and C is never checked. An empty list gives an empty successful result. Duplicate ids do not
    /// duplicate rows, since the query only tests membership.
    /// </summary>
    public async Task<Result<List<ExternalServiceMappingEntity>>> GetByExternalServiceIdsAsync(List<Guid> externalServiceIds, CancellationToken cancellationToken = default)
    {
        // Contains on the captured list becomes a membership filter in the database query, so the
        // whole batch costs one round trip.
        var entities = await DbSet
            .Where(x => externalServiceIds.Contains(x.ExternalServiceId))
            .ToListAsync(cancellationToken);

        foreach (var externalServiceId in externalServiceIds)
        {
            // Runs in memory against the rows already loaded, so each requested id is one scan of
            // that list.
            if (entities.All(x => x.ExternalServiceId != externalServiceId))
                return Result.Fail<List<ExternalServiceMappingEntity>>(NotFound(externalServiceId));
        }

        // Reached only when every requested id found a row; the list holds one entry per matching
        // row, in query order.
        return Result.Ok(entities);
    }

    /// <summary>
    /// The predicate and id passed for the existence check cover ExternalServiceId only.
    /// </summary>
    public Task<Result<ExternalServiceMappingEntity>> CreateAsync(CreateExternalServiceMappingArgs args, CancellationToken cancellationToken = default) =>
        InsertAsync(
            new ExternalServiceMappingEntity(args.Id)
            {
                ExternalServiceId = args.ExternalServiceId,
                ExternalServiceCode = args.ExternalServiceCode,
                LisAnalysisHisCode = args.LisAnalysisHisCode,
                LisAnalysisId = args.LisAnalysisId,
            },
            x => x.ExternalServiceId == args.ExternalServiceId,
            args.ExternalServiceId,
            cancellationToken);

    /// <summary>
    /// Takes the mapping's own Guid Id and replaces all four mapped fields, ExternalServiceId
    /// included. It hands UpdateByIdAsync no predicate on that field, unlike the one CreateAsync
    /// passes to InsertAsync.
    /// </summary>
    public Task<Result<ExternalServiceMappingEntity>> UpdateAsync(Guid id, UpdateExternalServiceMappingArgs args, CancellationToken cancellationToken = default) =>
        UpdateByIdAsync(
            id,
            entity =>
            {
                // Written first, though the order of the four assignments does not matter, since
                // they all act on the same loaded entity inside the callback.
                entity.ExternalServiceId = args.ExternalServiceId;
                entity.ExternalServiceCode = args.ExternalServiceCode;
                entity.LisAnalysisHisCode = args.LisAnalysisHisCode;
                entity.LisAnalysisId = args.LisAnalysisId;
            },
            cancellationToken);
}

/*
 * Declares access to mappings between an external coverage plan and a LIS price plan: lookup by
 * mapping id, external Guid, external code or LIS price plan id, creation, update by mapping id,
 * and a composable query.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.CoveragePlanMapping;
using GARDENOR.LIS.AntiCorruption.Entities;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public interface ICoveragePlanMappingManager
{
    Task<Result<CoveragePlanMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<Result<CoveragePlanMappingEntity>> GetByExternalCoveragePlanIdAsync(Guid externalCoveragePlanId, CancellationToken cancellationToken = default);

    Task<Result<CoveragePlanMappingEntity>> GetByExternalCoveragePlanCodeAsync(string externalCoveragePlanCode, CancellationToken cancellationToken = default);

    Task<Result<CoveragePlanMappingEntity>> GetByLisPricePlanIdAsync(int lisPricePlanId, CancellationToken cancellationToken = default);

    Task<IQueryable<CoveragePlanMappingEntity>> GetQueryableAsync();

    Task<Result<CoveragePlanMappingEntity>> CreateAsync(CreateCoveragePlanMappingArgs args, CancellationToken cancellationToken = default);

    /// <summary>
    /// The Guid passed is the mapping's own id, not the external coverage plan id.
    /// </summary>
    Task<Result<CoveragePlanMappingEntity>> UpdateAsync(Guid id, UpdateCoveragePlanMappingArgs args, CancellationToken cancellationToken = default);
}

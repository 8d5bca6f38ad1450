/*
 * Declares lookups of a branch mapping by external Guid, external code or LIS integer branch id,
 * plus creation and a raw query, with each single-entity outcome wrapped in a FluentResults
 * Result.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.BranchMapping;
using GARDENOR.LIS.AntiCorruption.Entities;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public interface IBranchMappingManager
{
    Task<Result<BranchMappingEntity>> GetByExternalBranchIdAsync(Guid externalBranchId, CancellationToken cancellationToken = default);

    Task<Result<BranchMappingEntity>> GetByExternalBranchCodeAsync(string externalBranchCode, CancellationToken cancellationToken = default);

    Task<Result<BranchMappingEntity>> GetByLisBranchIdAsync(int lisBranchId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the query itself rather than results, so callers can add LINQ filters before it
    /// runs.
    /// </summary>
    Task<IQueryable<BranchMappingEntity>> GetQueryableAsync();

    Task<Result<BranchMappingEntity>> CreateAsync(CreateBranchMappingArgs args, CancellationToken cancellationToken = default);
}

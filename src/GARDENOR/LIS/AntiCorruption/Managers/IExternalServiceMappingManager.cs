/*
 * Declares the full set of operations on mappings from an external service to a LIS analysis:
 * single lookups by mapping id, external Guid or code, LIS analysis id or HIS code, a batch lookup
 * by external ids, create, update and delete.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.Entities;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public interface IExternalServiceMappingManager
{
    Task<Result<ExternalServiceMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<Result<ExternalServiceMappingEntity>> GetByExternalServiceIdAsync(Guid externalServiceId, CancellationToken cancellationToken = default);

    Task<Result<ExternalServiceMappingEntity>> GetByExternalServiceCodeAsync(string externalServiceCode, CancellationToken cancellationToken = default);

    Task<Result<ExternalServiceMappingEntity>> GetByLisAnalysisIdAsync(int lisAnalysisId, CancellationToken cancellationToken = default);

    Task<Result<ExternalServiceMappingEntity>> GetByLisAnalysisHisCodeAsync(string lisAnalysisHisCode, CancellationToken cancellationToken = default);

    /// <summary>
    /// The batch lookup returns one Result around a list rather than a Result per id; this
    /// interface exposes no IQueryable.
    /// </summary>
    Task<Result<List<ExternalServiceMappingEntity>>> GetByExternalServiceIdsAsync(List<Guid> externalServiceIds, CancellationToken cancellationToken = default);

    Task<Result<ExternalServiceMappingEntity>> CreateAsync(CreateExternalServiceMappingArgs args, CancellationToken cancellationToken = default);

    Task<Result<ExternalServiceMappingEntity>> UpdateAsync(Guid id, UpdateExternalServiceMappingArgs args, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a non-generic Result, carrying success or errors but no entity.
    /// </summary>
    Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}

/*
 * Declares lookups linking an external order to a LIS visit, by mapping id, external order Guid or
 * code, LIS visit id or LIS visit HIS code, with creation and a composable query but no update.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.ExternalOrderMapping;
using GARDENOR.LIS.AntiCorruption.Entities;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public interface IExternalOrderMappingManager
{
    Task<Result<ExternalOrderMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<Result<ExternalOrderMappingEntity>> GetByExternalOrderIdAsync(Guid externalOrderId, CancellationToken cancellationToken = default);

    Task<Result<ExternalOrderMappingEntity>> GetByExternalOrderCodeAsync(string externalOrderCode, CancellationToken cancellationToken = default);

    /// <summary>
    /// The LIS visit id is a long, unlike the int ids the other mapping managers take.
    /// </summary>
    Task<Result<ExternalOrderMappingEntity>> GetByLisVisitIdAsync(long lisVisitId, CancellationToken cancellationToken = default);

    Task<Result<ExternalOrderMappingEntity>> GetByLisVisitHisCodeAsync(string lisVisitHisCode, CancellationToken cancellationToken = default);

    Task<IQueryable<ExternalOrderMappingEntity>> GetQueryableAsync();

    Task<Result<ExternalOrderMappingEntity>> CreateAsync(CreateExternalOrderMappingArgs args, CancellationToken cancellationToken = default);
}

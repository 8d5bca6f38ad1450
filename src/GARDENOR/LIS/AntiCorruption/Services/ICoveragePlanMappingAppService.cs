/*
 * Declares application access to coverage plan mappings: the list of mapped external plan Guids,
 * creation, lookup by mapping id, external Guid, external code or LIS price plan id, and the full
 * list.
 */
using GARDENOR.LIS.AntiCorruption.DTOs.CoveragePlanMapping;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface ICoveragePlanMappingAppService : IApplicationService
{
    Task<ResultDto<List<Guid>>> GetMappedExternalCoveragePlanIdsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Creation answers with a ResultDto of bool rather than the mapping DTO, so callers get no id
    /// back from it.
    /// </summary>
    Task<ResultDto<bool>> CreateCoveragePlanMappingAsync(CreateCoveragePlanMappingDto createDto, CancellationToken cancellationToken = default);

    Task<ResultDto<CoveragePlanMappingDto>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<ResultDto<List<CoveragePlanMappingDto>>> GetListAsync(CancellationToken cancellationToken = default);

    Task<ResultDto<CoveragePlanMappingDto>> GetByExternalCoveragePlanIdAsync(Guid externalCoveragePlanId, CancellationToken cancellationToken = default);

    Task<ResultDto<CoveragePlanMappingDto>> GetByExternalCoveragePlanCodeAsync(string externalCoveragePlanCode, CancellationToken cancellationToken = default);

    Task<ResultDto<CoveragePlanMappingDto>> GetByLisPricePlanIdAsync(int lisPricePlanId, CancellationToken cancellationToken = default);
}

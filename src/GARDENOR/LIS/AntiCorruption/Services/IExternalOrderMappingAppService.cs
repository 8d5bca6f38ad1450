/*
 * Declares read-only application access to external order mappings: lookup by mapping id, external
 * order Guid or code, LIS visit id or HIS code, and the full list; no create or update.
 */
using GARDENOR.LIS.AntiCorruption.DTOs.ExternalOrderMapping;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IExternalOrderMappingAppService : IApplicationService
{
    Task<ResultDto<ExternalOrderMappingDto>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<ResultDto<List<ExternalOrderMappingDto>>> GetListAsync(CancellationToken cancellationToken = default);

    Task<ResultDto<ExternalOrderMappingDto>> GetByExternalOrderIdAsync(Guid externalOrderId, CancellationToken cancellationToken = default);

    Task<ResultDto<ExternalOrderMappingDto>> GetByExternalOrderCodeAsync(string code, CancellationToken cancellationToken = default);

    /// <summary>
    /// The LIS visit id is a long, matching IExternalOrderMappingManager.
    /// </summary>
    Task<ResultDto<ExternalOrderMappingDto>> GetByLisVisitIdAsync(long lisVisitId, CancellationToken cancellationToken = default);

    Task<ResultDto<ExternalOrderMappingDto>> GetByLisVisitHisCodeAsync(string code, CancellationToken cancellationToken = default);
}

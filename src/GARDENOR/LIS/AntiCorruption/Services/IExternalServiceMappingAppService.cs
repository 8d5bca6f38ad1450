/*
 * Declares application access to external service mappings: single lookups, a batch lookup by
 * external Guids, add, update and delete, with no CancellationToken on any method.
 */
using GARDENOR.LIS.AntiCorruption.DTOs.ExternalServiceMapping;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IExternalServiceMappingAppService : IApplicationService
{
    Task<ResultDto<ExternalServiceMappingDto>> GetByIdAsync(Guid id);

    Task<ResultDto<ExternalServiceMappingDto>> GetByExternalServiceIdAsync(Guid externalServiceId);

    Task<ResultDto<ExternalServiceMappingDto>> GetByExternalServiceCodeAsync(string externalServiceCode);

    Task<ResultDto<ExternalServiceMappingDto>> GetByLisAnalysisIdAsync(int lisAnalysisId);

    Task<ResultDto<ExternalServiceMappingDto>> GetByLisAnalysisHisCodeAsync(string lisAnalysisHisCode);

    Task<ResultDto<List<ExternalServiceMappingDto>>> GetByExternalServiceIdsAsync(List<Guid> externalServiceIds);

    Task<ResultDto> AddServiceAsync(ExternalServiceMappingDto input);

    /// <summary>
    /// Add and update both take the full ExternalServiceMappingDto; delete is keyed by the external
    /// service Guid rather than a mapping id.
    /// </summary>
    Task<ResultDto> UpdateAsync(ExternalServiceMappingDto input);

    Task<ResultDto> DeleteByExternalServiceIdAsync(Guid externalServiceId);
}

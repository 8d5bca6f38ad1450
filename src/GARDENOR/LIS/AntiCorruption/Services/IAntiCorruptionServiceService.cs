/*
 * Declares adding, updating and deleting services from the external system, plus syncing default
 * price plan prices; only the sync takes a CancellationToken.
 */
using CureMedLISv2.Common.DTO;
using GARDENOR.LIS.AntiCorruption.DTOs.ExternalServiceMapping;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IAntiCorruptionServiceService : IApplicationService
{
    Task<ResultDto<AddExternalServiceResultDto>> AddServiceAsync(AddExternalServiceDto input);

    Task<ResultDto<SyncDefaultPricePlanPricesResultDto>> SyncDefaultPricePlanPricesAsync(SyncDefaultPricePlanPricesDto input, CancellationToken cancellationToken = default);

    Task<ResultDto> UpdateAsync(UpdateExternalServiceDto input);

    /// <summary>
    /// Deletion is keyed by the external service Guid, not a mapping id.
    /// </summary>
    Task<ResultDto> DeleteByExternalServiceIdAsync(Guid externalServiceId);
}

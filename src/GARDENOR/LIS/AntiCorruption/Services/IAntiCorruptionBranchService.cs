/*
 * Declares the application operations that take branch data from the external system: create
 * returning a result DTO, update returning only success or failure, and syncing a branch's
 * coverage plans.
 */
using GARDENOR.LIS.AntiCorruption.DTOs;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IAntiCorruptionBranchService : IApplicationService
{
    Task<ResultDto<CreateBranchResultDto>> CreateAsync(ExternalBranchDto input, CancellationToken cancellationToken = default);

    Task<ResultDto> UpdateAsync(ExternalBranchDto input, CancellationToken cancellationToken = default);

    Task<ResultDto<SyncBranchCoveragePlansResultDto>> SyncBranchCoveragePlansAsync(SyncBranchCoveragePlansDto input, CancellationToken cancellationToken = default);
}

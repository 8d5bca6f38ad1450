/*
 * Declares the application operations for coverage plans coming from the external system: create
 * and update from one ExternalCoveragePlanDto shape, and syncing a plan's services, each answered
 * in a ResultDto with its own result type.
 */
using GARDENOR.LIS.AntiCorruption.DTOs.CoveragePlanMapping;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IAntiCorruptionCoveragePlanService : IApplicationService
{
    Task<ResultDto<CreateCoveragePlanResultDto>> CreateCoveragePlanAsync(ExternalCoveragePlanDto externalDto, CancellationToken cancellationToken = default);

    Task<ResultDto<UpdateCoveragePlanResultDto>> UpdateCoveragePlanAsync(ExternalCoveragePlanDto externalDto, CancellationToken cancellationToken = default);

    Task<ResultDto<SyncCoveragePlanServicesResultDto>> SyncCoveragePlanServicesAsync(SyncCoveragePlanServicesDto input, CancellationToken cancellationToken = default);
}

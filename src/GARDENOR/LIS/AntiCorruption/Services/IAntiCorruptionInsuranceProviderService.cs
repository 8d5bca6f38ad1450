/*
 * Declares creation and update of insurance providers, both taking the same
 * ExternalInsuranceProviderDto and returning a ResultDto with operation-specific result data.
 */
using GARDENOR.LIS.AntiCorruption.DTOs.InsuranceProviderMapping;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IAntiCorruptionInsuranceProviderService : IApplicationService
{
    Task<ResultDto<CreateInsuranceProviderResultDto>> CreateInsuranceProviderAsync(ExternalInsuranceProviderDto externalDto, CancellationToken cancellationToken = default);

    Task<ResultDto<UpdateInsuranceProviderResultDto>> UpdateInsuranceProviderAsync(ExternalInsuranceProviderDto externalDto, CancellationToken cancellationToken = default);
}

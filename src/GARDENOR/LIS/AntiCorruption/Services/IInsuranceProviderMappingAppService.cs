/*
 * Declares application access to insurance provider mappings: the list of mapped external provider
 * Guids, creation, lookup by mapping id, external Guid, external code or LIS insurance company id,
 * and the full list, each spelled with the fully qualified gardenor.lims ResultDto.
 */
using GARDENOR.LIS.AntiCorruption.DTOs.InsuranceProviderMapping;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IInsuranceProviderMappingAppService : IApplicationService
{
    /// <summary>
    /// Returns only external Guids, not full mappings.
    /// </summary>
    Task<gardenor.lims.ResultDto<List<Guid>>> GetMappedExternalInsuranceProviderIdsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Creation answers with a bool payload rather than the created mapping DTO.
    /// </summary>
    Task<gardenor.lims.ResultDto<bool>> CreateInsuranceProviderMappingAsync(CreateInsuranceProviderMappingDto createDto, CancellationToken cancellationToken = default);

    Task<gardenor.lims.ResultDto<InsuranceProviderMappingDto>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<gardenor.lims.ResultDto<List<InsuranceProviderMappingDto>>> GetListAsync(CancellationToken cancellationToken = default);

    Task<gardenor.lims.ResultDto<InsuranceProviderMappingDto>> GetByExternalInsuranceProviderIdAsync(Guid externalInsuranceProviderId, CancellationToken cancellationToken = default);

    Task<gardenor.lims.ResultDto<InsuranceProviderMappingDto>> GetByExternalInsuranceProviderCodeAsync(string externalInsuranceProviderCode, CancellationToken cancellationToken = default);

    Task<gardenor.lims.ResultDto<InsuranceProviderMappingDto>> GetByLisInsuranceCompanyIdAsync(int lisInsuranceCompanyId, CancellationToken cancellationToken = default);
}

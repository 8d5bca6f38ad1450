/*
 * Declares application access to doctor mappings: creation, a full list, and lookups by mapping
 * id, external doctor Guid or code, or LIS doctor id, all wrapped in ResultDto.
 */
using GARDENOR.LIS.AntiCorruption.DTOs.DoctorMapping;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IDoctorMappingService : IApplicationService
{
    /// <summary>
    /// Creation returns a ResultDto without payload, so no mapping data comes back.
    /// </summary>
    Task<ResultDto> CreateAsync(CreateDoctorMappingDto input, CancellationToken cancellationToken = default);

    Task<ResultDto<DoctorMappingDto>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<ResultDto<List<DoctorMappingDto>>> GetListAsync(CancellationToken cancellationToken = default);

    Task<ResultDto<DoctorMappingDto>> GetByExternalDoctorIdAsync(Guid externalDoctorId, CancellationToken cancellationToken = default);

    Task<ResultDto<DoctorMappingDto>> GetByExternalDoctorCodeAsync(string externalDoctorCode, CancellationToken cancellationToken = default);

    Task<ResultDto<DoctorMappingDto>> GetByLisDoctorIdAsync(int lisDoctorId, CancellationToken cancellationToken = default);
}

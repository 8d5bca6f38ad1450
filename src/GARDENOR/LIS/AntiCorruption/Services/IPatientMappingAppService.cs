/*
 * Declares the application-service contract for patient mappings, which link an external patient
 * (Guid id or code) to a LIS patient (int id). Every member returns its value wrapped in a
 * ResultDto and takes an optional cancellation token. Lookups go by mapping id, external id,
 * external code or LIS id. Creation reports only a bool for success.
 */
using GARDENOR.LIS.AntiCorruption.DTOs.PatientMapping;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IPatientMappingAppService : IApplicationService
{
    Task<ResultDto<List<Guid>>> GetMappedExternalPatientIdsAsync(CancellationToken cancellationToken = default);

    Task<ResultDto<bool>> CreatePatientMappingAsync(CreatePatientMappingDto createPatientMappingDto, CancellationToken cancellationToken = default);

    Task<ResultDto<PatientMappingDto>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<ResultDto<List<PatientMappingDto>>> GetListAsync(CancellationToken cancellationToken = default);

    Task<ResultDto<PatientMappingDto>> GetByExternalPatientIdAsync(Guid externalPatientId, CancellationToken cancellationToken = default);

    Task<ResultDto<PatientMappingDto>> GetByExternalPatientCodeAsync(string externalPatientCode, CancellationToken cancellationToken = default);

    Task<ResultDto<PatientMappingDto>> GetByLisPatientIdAsync(int lisPatientId, CancellationToken cancellationToken = default);
}

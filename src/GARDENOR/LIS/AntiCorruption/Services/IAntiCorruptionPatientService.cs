/*
 * Declares the application operations for patients from the external system: create and update
 * from one ExternalPatientDto, a list of integer patient ids, and a HIS code fetched by integer
 * patient id.
 */
using Volo.Abp.Application.Services;
using GARDENOR.LIS.AntiCorruption.DTOs;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IAntiCorruptionPatientService : IApplicationService
{
    Task<ResultDto<CreatePatientResultDto>> CreatePatientAsync(ExternalPatientDto externalDto, CancellationToken cancellationToken = default);

    Task<ResultDto<UpdatePatientResultDto>> UpdatePatientAsync(ExternalPatientDto externalDto, CancellationToken cancellationToken = default);

    Task<ResultDto<List<int>>> GetAllGlabPatientIdsAsync(CancellationToken cancellationToken = default);

    Task<ResultDto<string>> GetPatientHISCodeAsync(int patientId, CancellationToken cancellationToken = default);
}

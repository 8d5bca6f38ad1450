/*
 * Declares creation and update of doctors from external data, with separate input DTOs and a
 * ResultDto carrying no payload.
 */
using GARDENOR.LIS.AntiCorruption.DTOs.AclDoctor;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IAntiCorruptionDoctorService : IApplicationService
{
    Task<ResultDto> CreateAsync(CreateExternalDoctorDto input, CancellationToken cancellationToken = default);

    Task<ResultDto> UpdateAsync(UpdateExternalDoctorDto input, CancellationToken cancellationToken = default);
}

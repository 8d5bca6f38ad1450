/*
 * Declares lookups of a doctor mapping by its own id, the external doctor's Guid or code, or the
 * LIS integer doctor id, plus creation and a composable query; there is no update or delete here.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.DoctorMapping;
using GARDENOR.LIS.AntiCorruption.Entities;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public interface IDoctorMappingManager
{
    /// <summary>
    /// Takes the mapping's own id, distinct from the external doctor id.
    /// </summary>
    Task<Result<DoctorMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<Result<DoctorMappingEntity>> GetByExternalDoctorIdAsync(Guid externalDoctorId, CancellationToken cancellationToken = default);

    Task<Result<DoctorMappingEntity>> GetByExternalDoctorCodeAsync(string externalDoctorCode, CancellationToken cancellationToken = default);

    Task<Result<DoctorMappingEntity>> GetByLisDoctorIdAsync(int lisDoctorId, CancellationToken cancellationToken = default);

    Task<IQueryable<DoctorMappingEntity>> GetQueryableAsync();

    Task<Result<DoctorMappingEntity>> CreateAsync(CreateDoctorMappingArgs args, CancellationToken cancellationToken = default);
}

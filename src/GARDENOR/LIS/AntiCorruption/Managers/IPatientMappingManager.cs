/*
 * Declares access to mappings between an external patient and a LIS patient; PatientMappingManager
 * implements it over MappingManagerBase.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.PatientMapping;
using GARDENOR.LIS.AntiCorruption.Entities;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public interface IPatientMappingManager
{
    Task<Result<PatientMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<Result<PatientMappingEntity>> GetByExternalPatientIdAsync(Guid externalPatientId, CancellationToken cancellationToken = default);

    Task<Result<PatientMappingEntity>> GetByExternalPatientCodeAsync(string externalPatientCode, CancellationToken cancellationToken = default);

    Task<Result<PatientMappingEntity>> GetByLisPatientIdAsync(int lisPatientId, CancellationToken cancellationToken = default);

    Task<IQueryable<PatientMappingEntity>> GetQueryableAsync();

    /// <summary>
    /// Fails with the already-exists message when a mapping for the same external patient Guid is
    /// stored; matching codes or LIS ids are not checked.
    /// </summary>
    Task<Result<PatientMappingEntity>> CreateAsync(CreatePatientMappingArgs args, CancellationToken cancellationToken = default);

    Task<Result<PatientMappingEntity>> UpdateAsync(Guid id, UpdatePatientMappingArgs args, CancellationToken cancellationToken = default);
}

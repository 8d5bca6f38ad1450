/*
 * Adapts MappingManagerBase to patient mappings, pairing an external patient Guid and code with a
 * LIS patient id and HIS code. Lookups, insert and update each hand the base a single-column
 * predicate and the value to report, and the base builds the FluentResults outcome.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.PatientMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public class PatientMappingManager : MappingManagerBase<PatientMappingEntity>, IPatientMappingManager, ITransientDependency
{
    public PatientMappingManager(AntiCorruptionDbContext dbContext, IStringLocalizer<AntiCorruptionResource> localizer)
        : base(dbContext, localizer, "PatientMapping:PatientMappingNotFound", "PatientMapping:PatientMappingAlreadyExists")
    {
    }

    /// <summary>
    /// A miss reports the Guid searched for through the PatientMappingNotFound message.
    /// </summary>
    public Task<Result<PatientMappingEntity>> GetByExternalPatientIdAsync(Guid externalPatientId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalPatientId == externalPatientId, externalPatientId, cancellationToken);

    public Task<Result<PatientMappingEntity>> GetByExternalPatientCodeAsync(string externalPatientCode, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalPatientCode == externalPatientCode, externalPatientCode, cancellationToken);

    /// <summary>
    /// Matches LisPatientId only; the HIS code has no lookup here.
    /// </summary>
    public Task<Result<PatientMappingEntity>> GetByLisPatientIdAsync(int lisPatientId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.LisPatientId == lisPatientId, lisPatientId, cancellationToken);

    /// <summary>
    /// The duplicate check compares ExternalPatientId alone; the entity key comes from args.Id.
    /// </summary>
    public Task<Result<PatientMappingEntity>> CreateAsync(CreatePatientMappingArgs args, CancellationToken cancellationToken = default) =>
        InsertAsync(
            new PatientMappingEntity(args.Id)
            {
                ExternalPatientId = args.ExternalPatientId,
                ExternalPatientCode = args.ExternalPatientCode,
                LisPatientId = args.LisPatientId,
                LisPatientHisCode = args.LisPatientHisCode,
            },
            x => x.ExternalPatientId == args.ExternalPatientId,
            args.ExternalPatientId,
            cancellationToken);

    public Task<Result<PatientMappingEntity>> UpdateAsync(Guid id, UpdatePatientMappingArgs args, CancellationToken cancellationToken = default) =>
        UpdateByIdAsync(
            id,
            entity =>
            {
                // Every field but ExternalPatientId is overwritten, so the column the duplicate
                // check relies on cannot change after creation; null values in args are written as
                // they are.
                entity.ExternalPatientCode = args.ExternalPatientCode;
                entity.LisPatientId = args.LisPatientId;
                entity.LisPatientHisCode = args.LisPatientHisCode;
            },
            cancellationToken);
}

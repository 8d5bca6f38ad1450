/*
 * Looks up and creates doctor mappings through MappingManagerBase. It gives the base class the db
 * context, the localizer and the doctor mapping not-found and already-exists keys. Lookups pass
 * FindAsync a one-column predicate with the searched value, by external id, external code or Lis
 * doctor id. Creation passes InsertAsync the entity together with a predicate and id on
 * ExternalDoctorId.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.DoctorMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public class DoctorMappingManager : MappingManagerBase<DoctorMappingEntity>, IDoctorMappingManager, ITransientDependency
{
    public DoctorMappingManager(AntiCorruptionDbContext dbContext, IStringLocalizer<AntiCorruptionResource> localizer)
        : base(dbContext, localizer, "DoctorMapping:DoctorMappingNotFound", "DoctorMapping:DoctorMappingAlreadyExists")
    {
    }

    public Task<Result<DoctorMappingEntity>> GetByExternalDoctorIdAsync(Guid externalDoctorId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalDoctorId == externalDoctorId, externalDoctorId, cancellationToken);

    /// <summary>
    /// ExternalDoctorCode is nullable on the entity, so rows created without a code can never match
    /// the string given here.
    /// </summary>
    public Task<Result<DoctorMappingEntity>> GetByExternalDoctorCodeAsync(string externalDoctorCode, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalDoctorCode == externalDoctorCode, externalDoctorCode, cancellationToken);

    public Task<Result<DoctorMappingEntity>> GetByLisDoctorIdAsync(int lisDoctorId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.LisDoctorId == lisDoctorId, lisDoctorId, cancellationToken);

    /// <summary>
    /// The external code is copied as given and may be null; the existence predicate and id concern
    /// ExternalDoctorId alone.
    /// </summary>
    public Task<Result<DoctorMappingEntity>> CreateAsync(CreateDoctorMappingArgs args, CancellationToken cancellationToken = default) =>
        InsertAsync(
            new DoctorMappingEntity(args.Id)
            {
                ExternalDoctorId = args.ExternalDoctorId,
                ExternalDoctorCode = args.ExternalDoctorCode,
                LisDoctorId = args.LisDoctorId,
            },
            x => x.ExternalDoctorId == args.ExternalDoctorId,
            args.ExternalDoctorId,
            cancellationToken);
}

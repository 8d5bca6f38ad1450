/*
 * Looks up and creates branch mappings on top of MappingManagerBase. It gives the base class the
 * db context, the localizer and the keys for not-found and already-exists messages. Each lookup
 * hands FindAsync a predicate on one column plus the value searched for. Creation hands
 * InsertAsync the new entity, a predicate on ExternalBranchId and that id.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.BranchMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public class BranchMappingManager : MappingManagerBase<BranchMappingEntity>, IBranchMappingManager, ITransientDependency
{
    public BranchMappingManager(AntiCorruptionDbContext dbContext, IStringLocalizer<AntiCorruptionResource> localizer)
        : base(dbContext, localizer, "BranchMapping:BranchMappingNotFound", "BranchMapping:BranchMappingAlreadyExists")
    {
    }

    public Task<Result<BranchMappingEntity>> GetByExternalBranchIdAsync(Guid externalBranchId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalBranchId == externalBranchId, externalBranchId, cancellationToken);

    public Task<Result<BranchMappingEntity>> GetByExternalBranchCodeAsync(string externalBranchCode, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalBranchCode == externalBranchCode, externalBranchCode, cancellationToken);

    /// <summary>
    /// Lookup from the Lis side, by the branch id a mapping points to.
    /// </summary>
    public Task<Result<BranchMappingEntity>> GetByLisBranchIdAsync(int lisBranchId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.LisBranchId == lisBranchId, lisBranchId, cancellationToken);

    /// <summary>
    /// The predicate and id passed after the entity cover ExternalBranchId only; the code and Lis
    /// branch id play no part in them.
    /// </summary>
    public Task<Result<BranchMappingEntity>> CreateAsync(CreateBranchMappingArgs args, CancellationToken cancellationToken = default) =>
        InsertAsync(
            new BranchMappingEntity(args.Id)
            {
                ExternalBranchId = args.ExternalBranchId,
                ExternalBranchCode = args.ExternalBranchCode,
                LisBranchId = args.LisBranchId,
            },
            x => x.ExternalBranchId == args.ExternalBranchId,
            args.ExternalBranchId,
            cancellationToken);
}

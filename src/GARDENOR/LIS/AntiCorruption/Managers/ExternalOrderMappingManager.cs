/*
 * Looks up and creates external order mappings through MappingManagerBase. It gives the base class
 * the db context, the localizer and the not-found and already-exists keys, and keeps
 * ICurrentTenant for stamping new rows. Lookups work from either side: the external order id or
 * code, or the Lis visit id or His code, each passed to FindAsync as a one-column predicate with
 * its value. Creation adds the tenant and creation time to the copied args before InsertAsync,
 * with a predicate on ExternalOrderId.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.ExternalOrderMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public class ExternalOrderMappingManager : MappingManagerBase<ExternalOrderMappingEntity>, IExternalOrderMappingManager, ITransientDependency
{
    /// <summary>
    /// Read only in CreateAsync, for the tenant id stamped on each new mapping.
    /// </summary>
    private readonly ICurrentTenant _currentTenant;

    public ExternalOrderMappingManager(
        AntiCorruptionDbContext dbContext,
        IStringLocalizer<AntiCorruptionResource> localizer,
        ICurrentTenant currentTenant)
        : base(dbContext, localizer, "ExternalOrderMapping:ExternalOrderMappingNotFound", "ExternalOrderMapping:ExternalOrderMappingAlreadyExists")
    {
        _currentTenant = currentTenant;
    }

    public Task<Result<ExternalOrderMappingEntity>> GetByExternalOrderIdAsync(Guid externalOrderId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalOrderId == externalOrderId, externalOrderId, cancellationToken);

    public Task<Result<ExternalOrderMappingEntity>> GetByExternalOrderCodeAsync(string externalOrderCode, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalOrderCode == externalOrderCode, externalOrderCode, cancellationToken);

    public Task<Result<ExternalOrderMappingEntity>> GetByLisVisitIdAsync(long lisVisitId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.LisVisitId == lisVisitId, lisVisitId, cancellationToken);

    public Task<Result<ExternalOrderMappingEntity>> GetByLisVisitHisCodeAsync(string lisVisitHisCode, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.LisVisitHisCode == lisVisitHisCode, lisVisitHisCode, cancellationToken);

    /// <summary>
    /// The existence predicate and id cover ExternalOrderId only; codes and the Lis visit are not
    /// part of the check.
    /// </summary>
    public Task<Result<ExternalOrderMappingEntity>> CreateAsync(CreateExternalOrderMappingArgs args, CancellationToken cancellationToken = default) =>
        InsertAsync(
            new ExternalOrderMappingEntity(args.Id)
            {
                ExternalOrderId = args.ExternalOrderId,
                ExternalOrderCode = args.ExternalOrderCode,
                LisVisitId = args.LisVisitId,
                LisVisitHisCode = args.LisVisitHisCode,
                TenantId = _currentTenant.Id,
                CreationTime = DateTime.Now,
            },
            x => x.ExternalOrderId == args.ExternalOrderId,
            args.ExternalOrderId,
            cancellationToken);
}

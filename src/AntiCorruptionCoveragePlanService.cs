/*
 * Turns external coverage plan data into LIS price plan writes made through the adapter, using
 * mapping managers to convert external insurance provider, branch, coverage plan and service ids
 * into LIS ids. Creating and updating a plan both resolve the insurance company and branch list
 * first, then write the price plan, then create or update the CoveragePlanMapping that links the
 * external plan id to the LIS price plan id. Syncing plan services runs three phases in a fixed
 * order: explicit deletes, then upserts, then reconcile. The upsert phase records which analyses
 * each plan should keep, and the reconcile phase reads that record, so the phases cannot be
 * reordered. Each public method catches exceptions and returns them as a failed ResultDto instead
 * of throwing.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Adapters;
using GARDENOR.LIS.AntiCorruption.Args.CoveragePlanMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.CoveragePlanMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Guids;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services
{
    /// <summary>
    /// ANTI-CORRUPTION LAYER Application Service for coverage plans.
    /// Coordinates integration of external coverage plans into LIS PricePlan writes,
    /// and maintains the AntiCorruption CoveragePlanMapping that anchors each external plan to a LIS PricePlan.
    /// </summary>
    public class AntiCorruptionCoveragePlanService : ApplicationService, IAntiCorruptionCoveragePlanService
    {
        private readonly ILogger<AntiCorruptionCoveragePlanService> _logger;
        /// <summary>
        /// Makes every LIS write. Each public method calls SetupSystemUserContextAsync on it before
        /// its first write, except when a sync has no work to do.
        /// </summary>
        private readonly ILISCoveragePlanAdapter _adapter;
        /// <summary>
        /// Holds the external coverage plan to LIS price plan links. Create uses it to avoid
        /// creating a plan twice, update uses it to find the target plan, and sync uses it to
        /// translate plan ids.
        /// </summary>
        private readonly ICoveragePlanMappingManager _mappingManager;
        private readonly IInsuranceProviderMappingManager _insuranceProviderMappingManager;
        private readonly IBranchMappingManager _branchMappingManager;
        /// <summary>
        /// Used only by sync, to turn external service ids into LIS analysis ids.
        /// </summary>
        private readonly IExternalServiceMappingManager _serviceMappingManager;
        /// <summary>
        /// Supplies the Id of each new CoveragePlanMapping record.
        /// </summary>
        private readonly IGuidGenerator _guidGenerator;
        private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

        public AntiCorruptionCoveragePlanService(
            ILogger<AntiCorruptionCoveragePlanService> logger,
            ILISCoveragePlanAdapter adapter,
            ICoveragePlanMappingManager mappingManager,
            IInsuranceProviderMappingManager insuranceProviderMappingManager,
            IBranchMappingManager branchMappingManager,
            IExternalServiceMappingManager serviceMappingManager,
            IGuidGenerator guidGenerator,
            IStringLocalizer<AntiCorruptionResource> localizer)
        {
            _logger = logger;
            _adapter = adapter;
            _mappingManager = mappingManager;
            _insuranceProviderMappingManager = insuranceProviderMappingManager;
            _branchMappingManager = branchMappingManager;
            _serviceMappingManager = serviceMappingManager;
            _guidGenerator = guidGenerator;
            _localizer = localizer;
        }

        /// <summary>
        /// Resolves in this order: the existing mapping, the insurance company, the branches, the
        /// price plan, and then the new mapping. Any failure up to and including the insurance
        /// company step returns before anything is written to LIS.
        /// </summary>
        public async Task<ResultDto<CreateCoveragePlanResultDto>> CreateCoveragePlanAsync(ExternalCoveragePlanDto externalDto, CancellationToken cancellationToken = default)
        {
            try
            {
                if (externalDto == null)
                {
                    return Result.Fail<CreateCoveragePlanResultDto>(_localizer["CoveragePlan:ExternalCoveragePlanDtoNull"]).ToResultDto();
                }

                // Runs after the null check and before any lookup or write. Both the adapter calls
                // and the mapping calls below happen under the context set up here.
                await _adapter.SetupSystemUserContextAsync();

                _logger.LogInformation("ACL Service: Creating coverage plan for ExternalCoveragePlanId {ExternalId}, code {Code}",
                    externalDto.ExternalCoveragePlanId, externalDto.ExternalCoveragePlanCode);

                var existingMapping = await _mappingManager.GetByExternalCoveragePlanIdAsync(externalDto.ExternalCoveragePlanId, cancellationToken);
                // Any successful lookup short-circuits to success with the stored LisPricePlanId,
                // and the LIS plan is not changed. A repeated create for the same external id
                // therefore gives back the same plan instead of a second one. A lookup failure of
                // any kind falls through to the create path.
                if (existingMapping.IsSuccess)
                {
                    _logger.LogInformation("ACL Service: Coverage plan already mapped for ExternalCoveragePlanId {ExternalId}, LisPricePlanId {LisId}",
                        externalDto.ExternalCoveragePlanId, existingMapping.Value.LisPricePlanId);
                    return Result.Ok(new CreateCoveragePlanResultDto { Success = true, LisPricePlanId = existingMapping.Value.LisPricePlanId }).ToResultDto();
                }

                // A failure here is returned as-is, before the price plan is created.
                var lisInsuranceCompanyId = await ResolveLisInsuranceCompanyIdAsync(externalDto, cancellationToken);
                if (lisInsuranceCompanyId.IsFailed)
                {
                    return Result.Fail<CreateCoveragePlanResultDto>(lisInsuranceCompanyId.Errors).ToResultDto();
                }

                // Never fails. Unmapped branches are dropped, and an empty string is passed on
                // when none remain.
                var hospitalBranchIds = await ResolveHospitalBranchIdsAsync(externalDto, cancellationToken);

                var createResult = await _adapter.CreatePricePlanAsync(externalDto, lisInsuranceCompanyId.Value, hospitalBranchIds, cancellationToken);
                if (createResult.IsFailed)
                {
                    return Result.Fail<CreateCoveragePlanResultDto>(createResult.Errors).ToResultDto();
                }

                var lisPricePlanId = createResult.Value;

                var mappingArgs = new CreateCoveragePlanMappingArgs
                {
                    Id = _guidGenerator.Create(),
                    ExternalCoveragePlanId = externalDto.ExternalCoveragePlanId,
                    ExternalCoveragePlanCode = externalDto.ExternalCoveragePlanCode,
                    LisPricePlanId = lisPricePlanId
                };
                var mappingResult = await _mappingManager.CreateAsync(mappingArgs, cancellationToken);
                // Reached only after the LIS price plan already exists. The call still reports
                // failure, and the new plan has no mapping. A later create for the same external
                // id finds no mapping and goes through CreatePricePlanAsync again.
                if (mappingResult.IsFailed)
                {
                    _logger.LogError("ACL Service: Price plan created but mapping failed for ExternalCoveragePlanId {ExternalId}, errors: {Errors}",
                        externalDto.ExternalCoveragePlanId, string.Join(", ", mappingResult.Errors.Select(e => e.Message)));
                    return Result.Fail<CreateCoveragePlanResultDto>(mappingResult.Errors).ToResultDto();
                }

                _logger.LogInformation("ACL Service: Coverage plan creation completed for ExternalCoveragePlanId {ExternalId}, LisPricePlanId {LisId}",
                    externalDto.ExternalCoveragePlanId, lisPricePlanId);

                return Result.Ok(new CreateCoveragePlanResultDto { Success = true, LisPricePlanId = lisPricePlanId }).ToResultDto();
            }
            catch (Exception ex)
            {
                // The null-conditional keeps this log line from throwing, whatever the state of
                // the input.
                _logger.LogError(ex, "ACL Service: Error creating coverage plan for ExternalCoveragePlanId {ExternalId}",
                    externalDto?.ExternalCoveragePlanId);
                return Result.Fail<CreateCoveragePlanResultDto>(ex.Message).ToResultDto();
            }
        }

        /// <summary>
        /// Needs an existing mapping, and a lookup failure is returned as the result. The LIS price
        /// plan id stays fixed across updates. Only the plan data and the mapping's stored code
        /// change.
        /// </summary>
        public async Task<ResultDto<UpdateCoveragePlanResultDto>> UpdateCoveragePlanAsync(ExternalCoveragePlanDto externalDto, CancellationToken cancellationToken = default)
        {
            try
            {
                if (externalDto == null)
                {
                    return Result.Fail<UpdateCoveragePlanResultDto>(_localizer["CoveragePlan:ExternalCoveragePlanDtoNull"]).ToResultDto();
                }

                await _adapter.SetupSystemUserContextAsync();

                _logger.LogInformation("ACL Service: Updating coverage plan for ExternalCoveragePlanId {ExternalId}, code {Code}",
                    externalDto.ExternalCoveragePlanId, externalDto.ExternalCoveragePlanCode);

                var mappingResult = await _mappingManager.GetByExternalCoveragePlanIdAsync(externalDto.ExternalCoveragePlanId, cancellationToken);
                if (mappingResult.IsFailed)
                {
                    return Result.Fail<UpdateCoveragePlanResultDto>(mappingResult.Errors).ToResultDto();
                }

                var mapping = mappingResult.Value;

                var lisInsuranceCompanyId = await ResolveLisInsuranceCompanyIdAsync(externalDto, cancellationToken);
                if (lisInsuranceCompanyId.IsFailed)
                {
                    return Result.Fail<UpdateCoveragePlanResultDto>(lisInsuranceCompanyId.Errors).ToResultDto();
                }

                var hospitalBranchIds = await ResolveHospitalBranchIdsAsync(externalDto, cancellationToken);

                // The mapping's LisPricePlanId picks the LIS plan to overwrite, so the external
                // plan stays anchored to the price plan it was created with.
                var updateResult = await _adapter.UpdatePricePlanAsync(externalDto, mapping.LisPricePlanId, lisInsuranceCompanyId.Value, hospitalBranchIds, cancellationToken);
                if (updateResult.IsFailed)
                {
                    return Result.Fail<UpdateCoveragePlanResultDto>(updateResult.Errors).ToResultDto();
                }

                // Only the code is updated. The external id and the LIS price plan id on the
                // mapping stay as they were.
                var mappingArgs = new UpdateCoveragePlanMappingArgs
                {
                    ExternalCoveragePlanCode = externalDto.ExternalCoveragePlanCode
                };
                var updateMappingResult = await _mappingManager.UpdateAsync(mapping.Id, mappingArgs, cancellationToken);
                // Logged as a warning only, and the method still returns success. The LIS plan
                // already holds the new data at this point, and the mapping keeps its previous
                // code.
                if (updateMappingResult.IsFailed)
                {
                    _logger.LogWarning("ACL Service: Price plan updated but mapping update failed for ExternalCoveragePlanId {ExternalId}, errors: {Errors}",
                        externalDto.ExternalCoveragePlanId, string.Join(", ", updateMappingResult.Errors.Select(e => e.Message)));
                }

                _logger.LogInformation("ACL Service: Coverage plan update completed for ExternalCoveragePlanId {ExternalId}, LisPricePlanId {LisId}",
                    externalDto.ExternalCoveragePlanId, mapping.LisPricePlanId);

                return Result.Ok(new UpdateCoveragePlanResultDto { Success = true, LisPricePlanId = mapping.LisPricePlanId }).ToResultDto();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ACL Service: Error updating coverage plan for ExternalCoveragePlanId {ExternalId}",
                    externalDto?.ExternalCoveragePlanId);
                return Result.Fail<UpdateCoveragePlanResultDto>(ex.Message).ToResultDto();
            }
        }

        /// <summary>
        /// A null input or null lists count as empty. Reconcile ids are deduplicated. Upserts and
        /// deletes are processed as given, duplicates included, in list order.
        /// </summary>
        public async Task<ResultDto<SyncCoveragePlanServicesResultDto>> SyncCoveragePlanServicesAsync(SyncCoveragePlanServicesDto input, CancellationToken cancellationToken = default)
        {
            try
            {
                var upserts = input?.Upserts ?? new List<ExternalCoveragePlanServiceDto>();
                var deletes = input?.Deletes ?? new List<ExternalCoveragePlanServiceKeyDto>();
                var reconcilePlanIds = (input?.ReconcileCoveragePlanIds ?? new List<Guid>()).Distinct().ToList();

                // With nothing to do it returns success with all counts at zero, and does not set
                // up the user context.
                if (upserts.Count == 0 && deletes.Count == 0 && reconcilePlanIds.Count == 0)
                {
                    return Result.Ok(new SyncCoveragePlanServicesResultDto { Success = true }).ToResultDto();
                }

                await _adapter.SetupSystemUserContextAsync();

                _logger.LogInformation("ACL Service: Syncing coverage-plan services. Upserts {Upserts}, Deletes {Deletes}, Reconcile {Reconcile}",
                    upserts.Count, deletes.Count, reconcilePlanIds.Count);

                // Both caches live for one call only and also store null for ids with no mapping.
                // For example, three upserts sharing one unmapped service id cause one lookup and
                // one warning, and skipped ends at 3.
                var pricePlanIdCache = new Dictionary<Guid, int?>();
                var analysisIdCache = new Dictionary<Guid, int?>();

                // skipped counts delete and upsert entries whose plan or service could not be
                // resolved. Plans skipped during reconcile are not counted.
                int added = 0, updated = 0, deleted = 0, skipped = 0;

                // LIS analysis ids that are still in the plan's final state per plan
                // (i.e. every upsert, whether it was newly added or just updated).
                var desiredAnalysisByPlan = new Dictionary<Guid, HashSet<int>>();
                // Plans where at least one upsert could not be resolved to a LIS analysis;
                // skip reconcile for those plans to avoid deleting on incomplete information.
                var planHadUnresolvedUpsert = new HashSet<Guid>();

                // 1) Apply explicit deletes for services that were removed
                foreach (var del in deletes)
                {
                    // Deletes run before upserts. A service that appears in both lists for the
                    // same plan is therefore removed and then written again, and it ends up
                    // present.
                    var pricePlanId = await ResolveLisPricePlanIdAsync(del.ExternalCoveragePlanId, pricePlanIdCache, cancellationToken);
                    var analysisId = await ResolveLisAnalysisIdAsync(del.ExternalServiceId, analysisIdCache, cancellationToken);

                    if (!pricePlanId.HasValue || !analysisId.HasValue)
                    {
                        skipped++;
                        continue;
                    }

                    // Only a true value is counted as deleted.
                    var delResult = await _adapter.DeleteAnalysisPricePlanAsync(pricePlanId.Value, analysisId.Value, cancellationToken);
                    if (delResult.IsFailed)
                    {
                        // The first failure ends the whole sync. Writes already made in this call
                        // are not undone by this method.
                        return Result.Fail<SyncCoveragePlanServicesResultDto>(delResult.Errors).ToResultDto();
                    }

                    if (delResult.Value)
                    {
                        deleted++;
                    }
                }

                // 2) Upsert added/updated services
                foreach (var svc in upserts)
                {
                    var pricePlanId = await ResolveLisPricePlanIdAsync(svc.ExternalCoveragePlanId, pricePlanIdCache, cancellationToken);
                    var analysisId = await ResolveLisAnalysisIdAsync(svc.ExternalServiceId, analysisIdCache, cancellationToken);

                    if (!pricePlanId.HasValue || !analysisId.HasValue)
                    {
                        skipped++;
                        // Marks the external plan so the reconcile phase leaves it alone. A
                        // partial desired set would otherwise cause rows to be deleted that simply
                        // could not be matched.
                        planHadUnresolvedUpsert.Add(svc.ExternalCoveragePlanId);
                        continue;
                    }

                    var upsertResult = await _adapter.UpsertAnalysisPricePlanAsync(pricePlanId.Value, analysisId.Value, svc.PatientPrice, svc.CoveragePrice, cancellationToken);
                    if (upsertResult.IsFailed)
                    {
                        _logger.LogError("ACL Service: Failed upserting AnalysisPricePlan for service {ExternalServiceId} / plan {ExternalCoveragePlanId}: {Errors}",
                            svc.ExternalServiceId, svc.ExternalCoveragePlanId, string.Join(", ", upsertResult.Errors.Select(e => e.Message)));
                        return Result.Fail<SyncCoveragePlanServicesResultDto>(upsertResult.Errors).ToResultDto();
                    }

                    // Any outcome other than Added is counted as updated.
                    if (upsertResult.Value == AnalysisPricePlanUpsertOutcome.Added)
                    {
                        added++;
                    }
                    else
                    {
                        updated++;
                    }

                    // The desired set is keyed by the external plan id, not the LIS id, because
                    // reconcile looks plans up by the external ids in ReconcileCoveragePlanIds.
                    if (!desiredAnalysisByPlan.TryGetValue(svc.ExternalCoveragePlanId, out var set))
                    {
                        set = new HashSet<int>();
                        desiredAnalysisByPlan[svc.ExternalCoveragePlanId] = set;
                    }
                    set.Add(analysisId.Value);
                }

                // 3) Reconcile: remove LIS AnalysisPricePlan rows for any service that is no longer
                //    part of the plan. This covers the case where external delete events were missed.
                foreach (var planId in reconcilePlanIds)
                {
                    // Only upsert failures block reconcile. Unresolved deletes for the same plan
                    // do not.
                    if (planHadUnresolvedUpsert.Contains(planId))
                    {
                        _logger.LogWarning("ACL Service: Skipping reconcile for coverage plan {PlanId}; one or more of its services could not be mapped",
                            planId);
                        continue;
                    }

                    var pricePlanId = await ResolveLisPricePlanIdAsync(planId, pricePlanIdCache, cancellationToken);
                    // An unmapped plan is skipped silently here. The resolver logged the warning
                    // the first time it met this id.
                    if (!pricePlanId.HasValue)
                    {
                        continue;
                    }

                    var existingResult = await _adapter.GetAnalysisIdsForPricePlanAsync(pricePlanId.Value, cancellationToken);
                    if (existingResult.IsFailed)
                    {
                        return Result.Fail<SyncCoveragePlanServicesResultDto>(existingResult.Errors).ToResultDto();
                    }

                    // A plan with no successful upserts in this call gets an empty desired set, so
                    // all of its existing rows are deleted. For example, existing rows {10, 11,
                    // 12} with upserts resolved to {10, 12} give toDelete {11}, and with no
                    // upserts toDelete is {10, 11, 12}.
                    var desired = desiredAnalysisByPlan.TryGetValue(planId, out var d) ? d : new HashSet<int>();
                    var toDelete = existingResult.Value.Where(analysisId => !desired.Contains(analysisId)).ToList();

                    foreach (var analysisId in toDelete)
                    {
                        // These deletes use LIS analysis ids read back from the adapter, so they
                        // need no service mapping lookup.
                        var delResult = await _adapter.DeleteAnalysisPricePlanAsync(pricePlanId.Value, analysisId, cancellationToken);
                        if (delResult.IsFailed)
                        {
                            return Result.Fail<SyncCoveragePlanServicesResultDto>(delResult.Errors).ToResultDto();
                        }

                        if (delResult.Value)
                        {
                            deleted++;
                        }
                    }
                }

                _logger.LogInformation("ACL Service: Coverage-plan services sync complete. Added {Added}, Updated {Updated}, Deleted {Deleted}, Skipped {Skipped}",
                    added, updated, deleted, skipped);

                return Result.Ok(new SyncCoveragePlanServicesResultDto
                {
                    Success = true,
                    AddedCount = added,
                    UpdatedCount = updated,
                    DeletedCount = deleted,
                    SkippedCount = skipped
                }).ToResultDto();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ACL Service: Error syncing coverage-plan services to GLab");
                return Result.Fail<SyncCoveragePlanServicesResultDto>(ex.Message).ToResultDto();
            }
        }

        /// <summary>
        /// A cache hit returns the stored value, including a stored null, without looking up again.
        /// Any lookup failure becomes null, and that null is cached as well.
        /// </summary>
        private async Task<int?> ResolveLisAnalysisIdAsync(Guid externalServiceId, Dictionary<Guid, int?> cache, CancellationToken cancellationToken)
        {
            if (cache.TryGetValue(externalServiceId, out var cached))
            {
                return cached;
            }

            var mapping = await _serviceMappingManager.GetByExternalServiceIdAsync(externalServiceId, cancellationToken);
            var resolved = mapping.IsSuccess ? (int?)mapping.Value.LisAnalysisId : null;
            if (!resolved.HasValue)
            {
                _logger.LogWarning("ACL Service: Service {ExternalServiceId} has no ExternalServiceMapping; skipping AnalysisPricePlan",
                    externalServiceId);
            }

            cache[externalServiceId] = resolved;
            return resolved;
        }

        /// <summary>
        /// Works the same way as the analysis resolver, keyed by external coverage plan id. Create
        /// and update do not use it, and call the mapping manager directly.
        /// </summary>
        private async Task<int?> ResolveLisPricePlanIdAsync(Guid externalCoveragePlanId, Dictionary<Guid, int?> cache, CancellationToken cancellationToken)
        {
            if (cache.TryGetValue(externalCoveragePlanId, out var cached))
            {
                return cached;
            }

            var mapping = await _mappingManager.GetByExternalCoveragePlanIdAsync(externalCoveragePlanId, cancellationToken);
            var resolved = mapping.IsSuccess ? (int?)mapping.Value.LisPricePlanId : null;
            if (!resolved.HasValue)
            {
                _logger.LogWarning("ACL Service: Coverage plan {ExternalCoveragePlanId} has no CoveragePlanMapping; skipping its service(s)",
                    externalCoveragePlanId);
            }

            cache[externalCoveragePlanId] = resolved;
            return resolved;
        }

        private async Task<Result<int>> ResolveLisInsuranceCompanyIdAsync(ExternalCoveragePlanDto externalDto, CancellationToken cancellationToken)
        {
            // An external provider id takes precedence. If its mapping lookup fails, the call
            // fails even when a LIS company id was also supplied.
            if (externalDto.ExternalInsuranceProviderId.HasValue)
            {
                var providerMapping = await _insuranceProviderMappingManager.GetByExternalInsuranceProviderIdAsync(externalDto.ExternalInsuranceProviderId.Value, cancellationToken);
                if (providerMapping.IsFailed)
                {
                    return Result.Fail<int>(providerMapping.Errors);
                }
                return Result.Ok(providerMapping.Value.LisInsuranceCompanyId);
            }

            // Used only when no provider id is given, and only if the id is positive. For example,
            // a null provider id with LisInsuranceCompanyId 0 falls through to the localized
            // failure below.
            if (externalDto.LisInsuranceCompanyId.HasValue && externalDto.LisInsuranceCompanyId.Value > 0)
            {
                return Result.Ok(externalDto.LisInsuranceCompanyId.Value);
            }

            return Result.Fail<int>(_localizer["CoveragePlan:InsuranceCompanyNotResolved"]);
        }

        /// <summary>
        /// Returns mapped LIS branch ids joined by commas. The result is an empty string when the
        /// list is null or empty, and also when none of the branches are mapped.
        /// </summary>
        private async Task<string> ResolveHospitalBranchIdsAsync(ExternalCoveragePlanDto externalDto, CancellationToken cancellationToken)
        {
            if (externalDto.AllowedBranches == null || externalDto.AllowedBranches.Count == 0)
            {
                return string.Empty;
            }

            var lisBranchIds = new List<int>();
            // Duplicate external ids are removed before lookup, so each branch is fetched once.
            foreach (var externalBranchId in externalDto.AllowedBranches.Distinct())
            {
                var branchMapping = await _branchMappingManager.GetByExternalBranchIdAsync(externalBranchId, cancellationToken);
                // An unmapped branch is skipped with a warning, and the rest of the plan still
                // goes through.
                if (branchMapping.IsFailed)
                {
                    _logger.LogWarning("ACL Service: Allowed branch {ExternalBranchId} for ExternalCoveragePlanId {ExternalId} has no BranchMapping; skipping",
                        externalBranchId, externalDto.ExternalCoveragePlanId);
                    continue;
                }

                lisBranchIds.Add(branchMapping.Value.LisBranchId);
            }

            // A second Distinct is needed because two external branches can map to the same LIS
            // branch. For example, external A and B both mapped to 5 give "5".
            return string.Join(",", lisBranchIds.Distinct());
        }
    }
}

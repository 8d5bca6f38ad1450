/*
 * Bridges an external branch model into the LIS. Each public operation resolves the external
 * branch through the branch mapping manager, translates the incoming DTO with the branch
 * translator, and calls the LIS branch adapter, returning FluentResults converted to ResultDto.
 * Creation is keyed on the external branch id and records a new BranchMapping once the LIS branch
 * exists, while updates require that mapping to already exist. Create and update both pass the
 * translated DTO through ApplyDefaultPricePlanAsync before the adapter call, so mapped default
 * provider and plan ids replace the translator's values. Exceptions in the public methods are
 * logged and returned as failed results instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Adapters;
using GARDENOR.LIS.AntiCorruption.Args.BranchMapping;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using GARDENOR.LIS.AntiCorruption.Translators;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

/// <summary>
/// Registered as transient through ITransientDependency, so each resolution gets a new instance. It
/// keeps no state between calls besides the injected collaborators.
/// </summary>
public class AntiCorruptionBranchService : ApplicationService, IAntiCorruptionBranchService, ITransientDependency
{
    private readonly ILogger<AntiCorruptionBranchService> _logger;
    private readonly IBranchTranslator _branchTranslator;
    private readonly ILISBranchAdapter _lisBranchAdapter;

    /// <summary>
    /// The three mapping managers hold the stored links between external ids and LIS ids for
    /// branches, coverage plans and insurance providers.
    /// </summary>
    private readonly IBranchMappingManager _branchMappingManager;
    private readonly ICoveragePlanMappingManager _coveragePlanMappingManager;
    private readonly IInsuranceProviderMappingManager _insuranceProviderMappingManager;
    private readonly IGuidGenerator _guidGenerator;
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public AntiCorruptionBranchService(
        ILogger<AntiCorruptionBranchService> logger,
        IBranchTranslator branchTranslator,
        ILISBranchAdapter lisBranchAdapter,
        IBranchMappingManager branchMappingManager,
        ICoveragePlanMappingManager coveragePlanMappingManager,
        IInsuranceProviderMappingManager insuranceProviderMappingManager,
        IGuidGenerator guidGenerator,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _logger = logger;
        _branchTranslator = branchTranslator;
        _lisBranchAdapter = lisBranchAdapter;

        _branchMappingManager = branchMappingManager;
        _coveragePlanMappingManager = coveragePlanMappingManager;
        _insuranceProviderMappingManager = insuranceProviderMappingManager;
        _guidGenerator = guidGenerator;
        _localizer = localizer;
    }

    /// <summary>
    /// Returns success with the LIS branch id, taken either from an existing mapping or from a
    /// newly created branch. Translator and adapter failures are passed through with their original
    /// errors.
    /// </summary>
    public async Task<ResultDto<CreateBranchResultDto>> CreateAsync(ExternalBranchDto input, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("ACL Service: Creating branch for ExternalBranchId {ExternalBranchId}, code {ExternalBranchCode}",
                input.ExternalBranchId, input.ExternalBranchCode);

            // Step 0: Check if branch already exists
            var existingMapping = await _branchMappingManager.GetByExternalBranchIdAsync(input.ExternalBranchId, cancellationToken);
            // Any successful lookup ends creation here, so repeating a create for the same
            // ExternalBranchId returns the same LisBranchId without calling the translator or
            // adapter again. A failed lookup is treated as no mapping, and creation proceeds.
            if (existingMapping.IsSuccess)
            {
                _logger.LogInformation("ACL Service: Branch already exists for ExternalBranchId {ExternalBranchId}, LisBranchId {LisBranchId}",
                    input.ExternalBranchId, existingMapping.Value.LisBranchId);
                return Result.Ok(new CreateBranchResultDto
                {
                    Success = true,
                    LisBranchId = existingMapping.Value.LisBranchId
                }).ToResultDto();
            }

            _logger.LogInformation("ACL Service: Proceeding with normal flow (translator + adapter + mapping)");

            // Step 1: Translate ExternalBranchDto => HospitalBranchDTO
            var translateResult = await _branchTranslator.TranslateForCreateBranchAsync(input, cancellationToken);
            if (translateResult.IsFailed)
            {
                return Result.Fail<CreateBranchResultDto>(translateResult.Errors).ToResultDto();
            }

            // Step 1.5: Apply the DEFAULT insurance provider / coverage plan to the LIS branch.
            // Non-fatal: a failed mapping lookup only logs a warning (keeping the LIS value).
            await ApplyDefaultPricePlanAsync(input, translateResult.Value, cancellationToken);

            // Step 2: Create branch in the LIS bounded context via the ACL adapter
            var createBranchResult = await _lisBranchAdapter.CreateBranchAsync(translateResult.Value, cancellationToken);
            if (createBranchResult.IsFailed)
            {
                return Result.Fail<CreateBranchResultDto>(createBranchResult.Errors).ToResultDto();
            }

            // The adapter's integer result is the LIS-side identifier, and it becomes the
            // LisBranchId stored in the new mapping below.
            int lisBranchId = createBranchResult.Value;

            // Step 3: Create BranchMapping to persist translation
            var mappingResult = await CreateBranchMappingAsync(input.ExternalBranchId, input.ExternalBranchCode, lisBranchId, cancellationToken);
            // The LIS branch already exists at this point, so this path returns a failed result
            // even though a branch was created. A later create for the same ExternalBranchId finds
            // no mapping and calls the adapter again.
            if (mappingResult.IsFailed)
            {
                _logger.LogError("ACL Service: Branch created in GLAB but mapping failed for ExternalBranchId {ExternalBranchId}", input.ExternalBranchId);
                return Result.Fail<CreateBranchResultDto>($"Branch created but mapping failed: {string.Join(", ", mappingResult.Errors.Select(e => e.Message))}").ToResultDto();
            }

            _logger.LogInformation("ACL Service: Branch creation completed for ExternalBranchId {ExternalBranchId}, LisBranchId {LisBranchId}",
                input.ExternalBranchId, lisBranchId);

            return Result.Ok(new CreateBranchResultDto 
            { 
                Success = true,
                LisBranchId = lisBranchId
            }).ToResultDto();
        }
        catch (System.Exception ex)
        {
            // Any exception, including a cancellation raised by the awaited calls, becomes a
            // failed result carrying only the exception message.
            _logger.LogError(ex, "ACL Service: Error creating branch for ExternalBranchId {ExternalBranchId}", input.ExternalBranchId);
            return Result.Fail<CreateBranchResultDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Requires an existing BranchMapping; without one it returns the manager's errors before
    /// translating anything.
    /// </summary>
    public async Task<ResultDto> UpdateAsync(ExternalBranchDto input, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("ACL Service: Updating branch for ExternalBranchId {ExternalBranchId}", input.ExternalBranchId);

            // Step 1: Get branch mapping to retrieve the LIS branch ID
            var mappingResult = await _branchMappingManager.GetByExternalBranchIdAsync(input.ExternalBranchId, cancellationToken);
            if (mappingResult.IsFailed)
            {
                return Result.Fail(mappingResult.Errors).ToResultDto();
            }

            // Step 2: Translate external consumer branch info to the LIS bounded context DTO
            var translateResult = await _branchTranslator.TranslateForEditBranchAsync(input, cancellationToken);
            if (translateResult.IsFailed)
            {
                return Result.Fail(translateResult.Errors).ToResultDto();
            }

            // Step 3: Set the LIS branch ID from the mapping
            translateResult.Value.HospitalBranchId = mappingResult.Value.LisBranchId;

            // Step 3.5: Re-apply the DEFAULT insurance provider / coverage plan. Non-fatal when a
            // mapping is missing — only a warning is logged and the LIS value is left unchanged.
            await ApplyDefaultPricePlanAsync(input, translateResult.Value, cancellationToken);

            // branchDto is the same object that already received the LIS branch id and the default
            // price plan ids above, so the adapter sees all of those changes.
            var branchDto = translateResult.Value;

            // Step 4: Update branch through the ACL adapter
            var updateResult = await _lisBranchAdapter.UpdateBranchAsync(branchDto, cancellationToken);
            if (updateResult.IsFailed)
            {
                _logger.LogError("ACL Service: Failed to update branch in GLAB for ExternalBranchId {ExternalBranchId}: {Error}", 
                    input.ExternalBranchId, string.Join(", ", updateResult.Errors.Select(e => e.Message)));
                // Only the first adapter error's message goes into the localized failure text, or
                // an empty string if there are none, while the log line above keeps every message
                // joined.
                return Result.Fail(_localizer["Branch:BranchUpdateFailedWithReason", updateResult.Errors.FirstOrDefault()?.Message ?? string.Empty])
                    .ToResultDto();
            }

            _logger.LogInformation("ACL Service: Branch update completed for ExternalBranchId {ExternalBranchId}, LisBranchId {LisBranchId}",
                input.ExternalBranchId, mappingResult.Value.LisBranchId);

            return Result.Ok().ToResultDto();
        }
        catch (System.Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error updating branch for ExternalBranchId {ExternalBranchId}", input.ExternalBranchId);
            return Result.Fail(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Sends the adapter the LIS price plan ids of those external plans that have a mapping. An
    /// external id with no CoveragePlanMapping is counted in SkippedCount instead of failing the
    /// call.
    /// </summary>
    public async Task<ResultDto<SyncBranchCoveragePlansResultDto>> SyncBranchCoveragePlansAsync(SyncBranchCoveragePlansDto input, CancellationToken cancellationToken = default)
    {
        try
        {
            if (input == null)
            {
                return Result.Fail<SyncBranchCoveragePlansResultDto>(_localizer["Branch:ExternalBranchDtoNull"]).ToResultDto();
            }

            // A null list is treated as empty and duplicates are removed, so ids [A, A, B] cause
            // only two lookups, and the logged count is 2.
            var externalCoveragePlanIds = (input.ExternalCoveragePlanIds ?? new List<System.Guid>()).Distinct().ToList();

            _logger.LogInformation("ACL Service: Syncing coverage plans of branch {ExternalBranchId}, {Count} coverage plan(s)",
                input.ExternalBranchId, externalCoveragePlanIds.Count);

            // Step 1: Resolve the LIS branch from the external branch id
            var branchMapping = await _branchMappingManager.GetByExternalBranchIdAsync(input.ExternalBranchId, cancellationToken);
            if (branchMapping.IsFailed)
            {
                return Result.Fail<SyncBranchCoveragePlansResultDto>(branchMapping.Errors).ToResultDto();
            }

            int lisBranchId = branchMapping.Value.LisBranchId;

            // Step 2: Resolve each external coverage plan id to its LIS price plan id.
            // Coverage plans without a mapping are skipped.
            var lisPricePlanIds = new List<int>();
            int skipped = 0;
            // Example: for distinct ids [A, B] where only A maps to price plan 7, the adapter
            // receives [7] and skipped ends at 1. If no id is mapped, an empty list is still
            // passed to the adapter.
            foreach (var externalCoveragePlanId in externalCoveragePlanIds)
            {
                var coveragePlanMapping = await _coveragePlanMappingManager.GetByExternalCoveragePlanIdAsync(externalCoveragePlanId, cancellationToken);
                if (coveragePlanMapping.IsFailed)
                {
                    _logger.LogWarning("ACL Service: Coverage plan {ExternalCoveragePlanId} of branch {ExternalBranchId} has no CoveragePlanMapping; skipping",
                        externalCoveragePlanId, input.ExternalBranchId);
                    skipped++;
                    continue;
                }

                lisPricePlanIds.Add(coveragePlanMapping.Value.LisPricePlanId);
            }

            // Step 3: Make the branch's LIS price plan list exactly the resolved set
            var syncResult = await _lisBranchAdapter.SyncBranchPricePlansAsync(lisBranchId, lisPricePlanIds, cancellationToken);
            if (syncResult.IsFailed)
            {
                return Result.Fail<SyncBranchCoveragePlansResultDto>(syncResult.Errors).ToResultDto();
            }

            _logger.LogInformation("ACL Service: Coverage plans of branch {ExternalBranchId} synced to LisBranchId {LisBranchId}, linked {Linked}, unlinked {Unlinked}, skipped {Skipped}",
                input.ExternalBranchId, lisBranchId, syncResult.Value.Linked, syncResult.Value.Unlinked, skipped);

            // Linked and unlinked counts come straight from the adapter's result, while
            // SkippedCount is counted locally in the loop above.
            return Result.Ok(new SyncBranchCoveragePlansResultDto
            {
                Success = true,
                LisBranchId = lisBranchId,
                LinkedCount = syncResult.Value.Linked,
                UnlinkedCount = syncResult.Value.Unlinked,
                SkippedCount = skipped
            }).ToResultDto();
        }
        catch (System.Exception ex)
        {
            // The null-conditional access keeps the log call itself from throwing when input is
            // null.
            _logger.LogError(ex, "ACL Service: Error syncing coverage plans of branch {ExternalBranchId}", input?.ExternalBranchId);
            return Result.Fail<SyncBranchCoveragePlansResultDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Resolves the branch's DEFAULT insurance provider / coverage plan ids (EXTERNAL ids)
    /// into LIS-side ids and applies them to the translated
    /// <see cref="ElmeRenLISv2.Common.DTO.HospitalBranchDTO"/>.
    ///
    /// Non-fatal: a failed mapping lookup only logs a warning and leaves the LIS value unchanged.
    /// </summary>
    private async Task ApplyDefaultPricePlanAsync(ExternalBranchDto input, ElmeRenLISv2.Common.DTO.HospitalBranchDTO branchDto, CancellationToken cancellationToken)
    {
        // Null and Guid.Empty both mean there is no default provider: no lookup is made and the
        // translator's InsuranceCompanyId is kept.
        if (input.ExternalInsuranceProviderId.HasValue && input.ExternalInsuranceProviderId.Value != Guid.Empty)
        {
            var providerMapping = await _insuranceProviderMappingManager.GetByExternalInsuranceProviderIdAsync(input.ExternalInsuranceProviderId.Value, cancellationToken);
            if (providerMapping.IsSuccess)
            {
                branchDto.InsuranceCompanyId = providerMapping.Value.LisInsuranceCompanyId;
            }
            else
            {
                _logger.LogWarning("ACL Service: Default insurance provider {ExternalInsuranceProviderId} of branch {ExternalBranchId} has no InsuranceProviderMapping; leaving the LIS value unchanged",
                    input.ExternalInsuranceProviderId, input.ExternalBranchId);
            }
        }

        // Handled independently of the provider block, so one default can be applied while the
        // other is absent or unmapped.
        if (input.ExternalCoveragePlanId.HasValue && input.ExternalCoveragePlanId.Value != Guid.Empty)
        {
            var coveragePlanMapping = await _coveragePlanMappingManager.GetByExternalCoveragePlanIdAsync(input.ExternalCoveragePlanId.Value, cancellationToken);
            if (coveragePlanMapping.IsSuccess)
            {
                branchDto.PricePlanId = coveragePlanMapping.Value.LisPricePlanId;
            }
            else
            {
                _logger.LogWarning("ACL Service: Default coverage plan {ExternalCoveragePlanId} of branch {ExternalBranchId} has no CoveragePlanMapping; leaving the LIS value unchanged",
                    input.ExternalCoveragePlanId, input.ExternalBranchId);
            }
        }
    }

    /// <summary>
    /// Turns any failure from the mapping manager, including a thrown exception, into a failed
    /// Result, so CreateAsync handles both through its single IsFailed check.
    /// </summary>
    private async Task<Result> CreateBranchMappingAsync(Guid externalBranchId, string externalBranchCode, int lisBranchId, CancellationToken cancellationToken = default)
    {
        try
        {
            // The mapping's own Id comes from the injected IGuidGenerator. The external id and
            // code are stored alongside the LIS branch id returned by the adapter.
            var createMappingArgs = new CreateBranchMappingArgs
            {
                Id = _guidGenerator.Create(),
                ExternalBranchId = externalBranchId,
                ExternalBranchCode = externalBranchCode,
                LisBranchId = lisBranchId
            };

            var mappingResult = await _branchMappingManager.CreateAsync(createMappingArgs, cancellationToken);
            if (mappingResult.IsFailed)
            {
                _logger.LogError("ACL Service: Failed to create BranchMapping for ExternalBranchId {ExternalBranchId}, errors: {Errors}",
                    externalBranchId, string.Join(", ", mappingResult.Errors.Select(e => e.Message)));
                return Result.Fail(mappingResult.Errors);
            }

            _logger.LogInformation("ACL Service: Created BranchMapping for ExternalBranchId {ExternalBranchId}, LisBranchId {LisBranchId}",
                externalBranchId, lisBranchId);
            return Result.Ok();
        }
        catch (System.Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error creating BranchMapping for ExternalBranchId {ExternalBranchId}", externalBranchId);
            return Result.Fail(ex.Message);
        }
    }
}

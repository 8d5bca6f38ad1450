/*
 * Links services from an external catalog to LIS analyses and keeps the LIS default price plan in
 * step with them. Each public method first awaits the system user context setup on the core
 * adapter. It then works from the stored mapping found by external service id, which ties an
 * external service to a LIS analysis id. Adding and updating resolve child mappings, translate the
 * input through the service translator and write the analysis through the LIS service adapter.
 * Adding then stores a new mapping and seeds the analysis into the default price plan. Price sync
 * upserts patient prices into that plan and counts what it did.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.CommonViewModels;
using CureMedLISv2.Common.DTO;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Adapters;
using GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using GARDENOR.LIS.AntiCorruption.Translators;
using gardenor.lims;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;

namespace GARDENOR.LIS.AntiCorruption.Services
{
    /// <summary>
    /// Application service that coordinates the mapping manager, translator and LIS adapters; every
    /// public result is a FluentResults result turned into a ResultDto.
    /// </summary>
    public class AntiCorruptionServiceService : ApplicationService, IAntiCorruptionServiceService
    {
        #region Fields        
        #region Adapters
        private readonly ILISCoreAdapter _lisCoreAdapter;
        private readonly ILISCoveragePlanAdapter _lisCoveragePlanAdapter;
        private readonly ILISServiceAdabter _lisServiceAdabter;
        #endregion Adapters
        #region Managers
        private readonly IExternalServiceMappingManager _externalServiceMappingManager;
        #endregion Managers
        #region Translators        
        private readonly IServiceTranslator _serviceTranslator;
        #endregion Translators

        #region Localization
        private readonly IStringLocalizer<AntiCorruptionResource> _localizer;
        #endregion Localization
        #endregion Fields

        #region Constructors

        public AntiCorruptionServiceService(
            IExternalServiceMappingManager externalServiceMappingManager,
            ILISCoreAdapter lisCoreAdapter,
            ILISCoveragePlanAdapter lisCoveragePlanAdapter,
            IServiceTranslator serviceTranslator,
            ILISServiceAdabter lisServiceAdabter,
            IStringLocalizer<AntiCorruptionResource> localizer)
        {
            _externalServiceMappingManager = externalServiceMappingManager;
            _lisCoreAdapter = lisCoreAdapter;
            _lisCoveragePlanAdapter = lisCoveragePlanAdapter;
            _serviceTranslator = serviceTranslator;
            _lisServiceAdabter = lisServiceAdabter;
            _localizer = localizer;
        }

        #endregion Constructors

        #region Public Methods

        public async Task<ResultDto<AddExternalServiceResultDto>> AddServiceAsync(AddExternalServiceDto input)
        {
            await _lisCoreAdapter.SetupSystemUserContextAsync();

            var existingMapping = await _externalServiceMappingManager
                .GetByExternalServiceIdAsync(input.ServiceId);

            // A successful lookup means this external service is already mapped, so the call fails
            // with a localized error before any analysis is created.
            if (existingMapping.IsSuccess)
            {
                return Result.Fail<AddExternalServiceResultDto>((_localizer["Service:ServiceMappingAlreadyExists"])).ToResultDto();
            }


            var children = new List<ExternalServiceMappingEntity>();

            // A null or empty child list skips the lookup, so the translator gets an empty list
            // rather than null.
            if (input.ChildServiceIds != null && input.ChildServiceIds.Any())
            {
                var childResult = await _externalServiceMappingManager
                    .GetByExternalServiceIdsAsync(input.ChildServiceIds);

                // A failed batch lookup of child mappings stops the call before anything is
                // written to the LIS.
                if (childResult.IsFailed)
                    return Result.Fail<AddExternalServiceResultDto>(childResult.Errors).ToResultDto();

                children = childResult.Value;
            }

            var translate = await _serviceTranslator.TranslateAddAnalysesAsync(input, children);

            if (translate.IsFailed)
                return Result.Fail<AddExternalServiceResultDto>(translate.Errors).ToResultDto();


            // The analysis is created in the LIS first, because the mapping below needs the
            // integer id it returns.
            var analysisResult = await _lisServiceAdabter.AddAnalysisAsync(translate.Value);

            if (analysisResult.IsFailed)
                return Result.Fail<AddExternalServiceResultDto>(analysisResult.Errors).ToResultDto();

            int lisAnalysisId = analysisResult.Value;

            // ExternalServiceCode takes the new analysis id as text (id 42 gives "42"), while
            // LisAnalysisHisCode takes the input's HIS code.
            var mappingDto = new CreateExternalServiceMappingArgs
            {
                Id = GuidGenerator.Create(),
                ExternalServiceId = input.ServiceId,
                ExternalServiceCode = lisAnalysisId.ToString(),
                LisAnalysisHisCode = input.ServiceHisCode,
                LisAnalysisId = lisAnalysisId
            };

            var createResult = await _externalServiceMappingManager.CreateAsync(mappingDto);

            if (createResult.IsFailed)
            {
                return Result.Fail<AddExternalServiceResultDto>(createResult.Errors).ToResultDto();
            }

            // Seeding runs only after the mapping is stored. It reports failures through logging
            // alone, so the result below is Ok either way.
            await SeedIntoDefaultPricePlanAsync(lisAnalysisId);

            return Result.Ok(new AddExternalServiceResultDto
            {
                LisAnalysisId = lisAnalysisId
            }).ToResultDto();
        }

        /// <summary>
        /// Upserts each requested patient price into the default price plan and returns counts of
        /// added, updated and skipped lines.
        /// </summary>
        public async Task<ResultDto<SyncDefaultPricePlanPricesResultDto>> SyncDefaultPricePlanPricesAsync(
            SyncDefaultPricePlanPricesDto input,
            CancellationToken cancellationToken = default)
        {
            await _lisCoreAdapter.SetupSystemUserContextAsync();

            var defaultPricePlanId = await _lisCoveragePlanAdapter
                .GetDefaultPricePlanIdAsync(cancellationToken);

            // Without a default price plan id no line can be priced, so the whole call fails
            // before the loop.
            if (defaultPricePlanId.IsFailed)
            {
                return Result.Fail<SyncDefaultPricePlanPricesResultDto>(defaultPricePlanId.Errors).ToResultDto();
            }

            var result = new SyncDefaultPricePlanPricesResultDto();

            // A null Services list is treated as empty, giving a result with all counts at zero.
            foreach (var line in input.Services ?? new List<DefaultPricePlanServicePriceDto>())
            {
                var mapping = await _externalServiceMappingManager
                    .GetByExternalServiceIdAsync(line.ServiceId, cancellationToken);

                // A line whose external service has no mapping is counted and skipped instead of
                // failing the batch; for three lines with one unmapped, Skipped ends at 1.
                if (mapping.IsFailed || mapping.Value == null)
                {
                    result.Skipped++;
                    continue;
                }

                // The line's PatientPrice goes in as the third argument, with zero as the fourth.
                var upsert = await _lisCoveragePlanAdapter
                    .UpsertAnalysisPricePlanAsync(
                        defaultPricePlanId.Value,
                        mapping.Value.LisAnalysisId,
                        line.PatientPrice,
                        0,
                        cancellationToken);

                // The first failed upsert ends the loop and returns only its errors; the counts
                // gathered so far are not returned.
                if (upsert.IsFailed)
                {
                    return Result.Fail<SyncDefaultPricePlanPricesResultDto>(upsert.Errors).ToResultDto();
                }

                // Any outcome other than Added is counted as Updated.
                if (upsert.Value == AnalysisPricePlanUpsertOutcome.Added)
                {
                    result.Added++;
                }
                else
                {
                    result.Updated++;
                }
            }

            // Reached only when every mapped line was upserted, so the logged counts cover the
            // whole input.
            Logger.LogInformation(
                "ACL Service: default price plan {PricePlanId} prices synced - {Added} added, {Updated} updated, {Skipped} skipped.",
                defaultPricePlanId.Value,
                result.Added,
                result.Updated,
                result.Skipped);

            return Result.Ok(result).ToResultDto();
        }

        /// <summary>
        /// Puts a newly added analysis into the default price plan with both price arguments at
        /// zero. Each failure is logged and the method returns normally, so the caller's result
        /// does not change. No cancellation token is passed here.
        /// </summary>
        private async Task SeedIntoDefaultPricePlanAsync(int lisAnalysisId)
        {
            var defaultPricePlanId = await _lisCoveragePlanAdapter.GetDefaultPricePlanIdAsync();

            if (defaultPricePlanId.IsFailed)
            {
                Logger.LogError(
                    "ACL Service: analysis {AnalysisId} was not seeded into the default price plan: {Errors}",
                    lisAnalysisId,
                    string.Join(", ", defaultPricePlanId.Errors.Select(x => x.Message)));
                return;
            }

            // The two zeros match the "at zero price" log message below.
            var upsert = await _lisCoveragePlanAdapter.UpsertAnalysisPricePlanAsync(
                defaultPricePlanId.Value,
                lisAnalysisId,
                0,
                0);

            if (upsert.IsFailed)
            {
                Logger.LogError(
                    "ACL Service: seeding analysis {AnalysisId} into default price plan {PricePlanId} failed: {Errors}",
                    lisAnalysisId,
                    defaultPricePlanId.Value,
                    string.Join(", ", upsert.Errors.Select(x => x.Message)));
                return;
            }

            Logger.LogInformation(
                "ACL Service: analysis {AnalysisId} seeded into default price plan {PricePlanId} at zero price",
                lisAnalysisId,
                defaultPricePlanId.Value);
        }

        public async Task<ResultDto> UpdateAsync(UpdateExternalServiceDto input)
        {
            await _lisCoreAdapter.SetupSystemUserContextAsync();

            var existing = await _externalServiceMappingManager.GetByExternalServiceIdAsync(input.ServiceId);
            // A failed lookup is reported as a localized not-found error; the translator's own
            // errors are not reached.
            if (existing.IsFailed) return Result.Fail(_localizer["Service:ServiceMappingNotFound"]).ToResultDto();

            var children = new List<ExternalServiceMappingEntity>();
            if (input.ChildServiceIds != null && input.ChildServiceIds.Any())
            {
                var childResult = await _externalServiceMappingManager.GetByExternalServiceIdsAsync(input.ChildServiceIds);
                if (childResult.IsFailed) return Result.Fail(childResult.Errors).ToResultDto();
                children = childResult.Value;
            }

            // Child mappings are resolved the same way as in AddServiceAsync, so an unresolved
            // child fails the update before the translator runs.
            var translate = await _serviceTranslator.TranslateUpdateAnalysesAsync(input, children);
            if (translate.IsFailed) return Result.Fail(translate.Errors).ToResultDto();

            // The analysis id always comes from the stored mapping, so the update targets the
            // analysis already linked to this external service, whatever the translator set.
            translate.Value.AnalysisId = existing.Value.LisAnalysisId;

            var analysisResult = await _lisServiceAdabter.UpdateAnalysisAsync(translate.Value);
            if (analysisResult.IsFailed) return Result.Fail(analysisResult.Errors).ToResultDto();

            // Unlike adding, both ExternalServiceCode and LisAnalysisHisCode take the input
            // ServiceCode. The analysis id is kept from the existing mapping.
            var updateArgs = new UpdateExternalServiceMappingArgs
            {
                ExternalServiceId = input.ServiceId,
                ExternalServiceCode = input.ServiceCode,
                LisAnalysisHisCode = input.ServiceCode,
                LisAnalysisId = existing.Value.LisAnalysisId
            };

            // The mapping is updated by its own Id, not by the external service id.
            var updateResult = await _externalServiceMappingManager.UpdateAsync(existing.Value.Id, updateArgs);
            return updateResult.IsFailed ? Result.Fail(updateResult.Errors).ToResultDto() : Result.Ok().ToResultDto();
        }

        public async Task<ResultDto> DeleteByExternalServiceIdAsync(Guid externalServiceId)
        {
            await _lisCoreAdapter.SetupSystemUserContextAsync();

            var existing = await _externalServiceMappingManager.GetByExternalServiceIdAsync(externalServiceId);
            // A failed lookup and a null mapping both give the same localized not-found error.
            if (existing.IsFailed || existing.Value == null) return Result.Fail(_localizer["Service:ServiceMappingNotFound"]).ToResultDto();

            // The mapping is removed before the LIS analysis. If the analysis delete then fails,
            // the error is returned with the mapping already gone.
            var deleteResult = await _externalServiceMappingManager.DeleteAsync(existing.Value.Id);
            if (deleteResult.IsFailed) return Result.Fail(deleteResult.Errors).ToResultDto();

            // The adapter's delete takes a list of analysis ids, so the single linked id is
            // wrapped in one.
            var lisAnalysisIds = new List<int> { existing.Value.LisAnalysisId };
            var deletedAnalysis = await _lisServiceAdabter.DeletedAnalysisAsync(lisAnalysisIds);
            if (deletedAnalysis.IsFailed) return Result.Fail(deletedAnalysis.Errors).ToResultDto();

            return Result.Ok().ToResultDto();
        }

        #endregion Public Methods
    }
}

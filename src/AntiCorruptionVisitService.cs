/*
 * Bridges an external ordering system and the LIS core for visits: creating visits, adding,
 * cancelling and suspending services, reading sample ids and time logs, checking prices,
 * collecting payment and fetching report data. Each public method first sets up the system user
 * context through the adapter. Most calls then resolve the external order id to a LIS visit id
 * through the external order mapping, which CreateVisitAsync stores when a visit is registered.
 * The translator turns external input into core input and core output back into external results,
 * and FluentResults values are converted to ResultDto on return. Exception handling differs by
 * method: most catch and return a failure, GetSampleIdsAsync rethrows, and the three check and
 * payment methods do not catch at all.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Adapters;
using GARDENOR.LIS.AntiCorruption.Args.ExternalOrderMapping;
using GARDENOR.LIS.AntiCorruption.DTOs;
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
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;

namespace GARDENOR.LIS.AntiCorruption.Services;

/// <summary>
/// Application service whose methods follow the same shape: resolve identifiers, translate the
/// input, call the LIS core adapter, then translate the result back.
/// </summary>
public class AntiCorruptionVisitService : ApplicationService, IAntiCorruptionVisitService
{

    private readonly ILogger<AntiCorruptionVisitService> _logger;
    private readonly IVisitTranslator _visitTranslator;
    private readonly ILISCoreAdapter _lisCoreAdapter;
    private readonly ICurrentTenant _currentTenant;
    private readonly IExternalOrderMappingManager _externalOrderMappingManager;
    /// <summary>
    /// Used only by SuspendVisitAsync, to resolve a unit of work on demand and hand it to the
    /// translator.
    /// </summary>
    private readonly IAbpLazyServiceProvider _lazyServiceProvider;
    /// <summary>
    /// Used only by CheckServiceValidityAsync, to map an external service id to a LIS analysis id.
    /// </summary>
    private readonly IExternalServiceMappingManager _externalServiceMappingManager;
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public AntiCorruptionVisitService(
        ILogger<AntiCorruptionVisitService> logger,
        IVisitTranslator visitTranslator,
        ILISCoreAdapter lisCoreAdapter,
        ICurrentTenant currentTenant,
        IExternalOrderMappingManager externalOrderMappingManager, 
        IAbpLazyServiceProvider lazyServiceProvider,
        IExternalServiceMappingManager externalServiceMappingManager, 
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _logger = logger;
        _visitTranslator = visitTranslator;
        _lisCoreAdapter = lisCoreAdapter;
        _currentTenant = currentTenant;
        _externalOrderMappingManager = externalOrderMappingManager;
        _lazyServiceProvider = lazyServiceProvider;
        _externalServiceMappingManager = externalServiceMappingManager;
        _localizer = localizer;
    }

    /// <summary>
    /// Looks up any existing mapping for the external order, translates the request, and returns
    /// the stored visit when a mapping exists. Otherwise it registers the visit through the
    /// adapter, records a mapping when the status is Ok, and converts the status into the external
    /// result.
    /// </summary>
    public async Task<ResultDto<ExternalLisVisitServiceDto>> CreateVisitAsync(
     ExternalVisitDto externalDto,
     CancellationToken cancellationToken = default)
    {
        try
        {

            // Runs before any lookup. Cancellation is checked only after it completes.
            await _lisCoreAdapter.SetupSystemUserContextAsync();
            cancellationToken.ThrowIfCancellationRequested();

            _logger.LogInformation(
                "ACL Service: Creating visit for external order {OrderId}, patient {PatientCode}, tenant {TenantName}",
                externalDto.ExternalOrderId, externalDto.PatientCode, _currentTenant.Name);

            // A failed lookup is not an error here; it only means no visit has been registered for
            // this order yet. The result is kept so the repeat check below can use it.
            var existingMapping = await _externalOrderMappingManager.GetByExternalOrderIdAsync(
                externalDto.ExternalOrderId,
                cancellationToken);

            // Translation runs before the repeat check. A request whose translation fails is
            // therefore rejected even when a mapping for the order already exists.
            var translateResult = await _visitTranslator.TranslateAsync(externalDto,cancellationToken);

            if (translateResult.IsFailed)
            {
                return Result.Fail<ExternalLisVisitServiceDto>(translateResult.Errors).ToResultDto();
            }

            // Filled from ValueOrDefault so it can be built whether or not a mapping exists. With
            // no mapping the code is null and the id is 0, but that object is returned only on the
            // existing-mapping path.
            var resultdto = new ExternalLisVisitServiceDto
            {
                LisVisitHisCode = existingMapping.ValueOrDefault?.LisVisitHisCode,
                LisVisitId = existingMapping.ValueOrDefault?.LisVisitId ?? 0
            };

            // A repeated request for an order that already has a mapping creates nothing. The call
            // returns success with the stored mapping's visit id and code without calling the
            // adapter, so retries from the ordering system do not register a second visit.
            if (existingMapping.IsSuccess)
            {
                _logger.LogInformation(
                    "ACL Service: Existing visit found for ExternalOrderId {ExternalOrderId}, returning LisVisitId {LisVisitId}",
                    externalDto.ExternalOrderId, existingMapping.Value.LisVisitId);

                return Result.Ok(resultdto).ToResultDto();
            }

            var addVisitDto = translateResult.Value;

            // The adapter result carries a registration status. Only a failed call returns here;
            // non-Ok statuses continue to TranslateResult below.
            var statusResult = await _lisCoreAdapter.CreateVisitAsync(addVisitDto, cancellationToken);

            if (statusResult.IsFailed)
            {
                return Result.Fail<ExternalLisVisitServiceDto>(statusResult.Errors).ToResultDto();
            }

            var status = statusResult.Value;

            // Only an Ok status records a mapping. With any other status no mapping is stored, so
            // a later request for the same order reaches the adapter again.
            if (status == RegisterVisitStatus.Ok)
            {
                // The visit id and HIS code come from the translated dto after the adapter call. A
                // null HIS code is stored as an empty string.
                var createMappingArgs = new CreateExternalOrderMappingArgs
                {
                    Id = GuidGenerator.Create(),
                    ExternalOrderId = externalDto.ExternalOrderId,
                    ExternalOrderCode = externalDto.ExternalOrderCode,
                    LisVisitId = addVisitDto.VisitId,
                    LisVisitHisCode =addVisitDto.VisitHISCode ?? string.Empty
                };

                var mappingResult = await _externalOrderMappingManager.CreateAsync(createMappingArgs, cancellationToken);

                if (mappingResult.IsFailed)
                {
                    _logger.LogError(
                        "ACL Service: Failed to create ExternalOrderMapping for ExternalOrderId {ExternalOrderId}, errors: {Errors}",
                        externalDto.ExternalOrderId, string.Join(", ", mappingResult.Errors.Select(e => e.Message)));

                    // At this point the core has accepted the visit but no mapping exists. The
                    // caller still receives a failure that lists the manager's error messages.
                    return Result.Fail<ExternalLisVisitServiceDto>(
                        "Visit created but mapping failed: " + string.Join(", ", mappingResult.Errors.Select(e => e.Message))).ToResultDto();
                }

                _logger.LogInformation(
                    "ACL Service: Created ExternalOrderMapping for ExternalOrderId {ExternalOrderId}, LisVisitId {LisVisitId}",
                    externalDto.ExternalOrderId, addVisitDto.VisitId);
            }

            // The status and the translated dto go back through the translator. The outcome for
            // non-Ok statuses is whatever the translator builds for them.
            var result = _visitTranslator.TranslateResult(status, addVisitDto);

            _logger.LogInformation(
                "ACL Service: Visit creation completed with status");

            return result.ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "ACL Service: Error creating visit for external order {OrderId}",
                externalDto.ExternalOrderId);

            // The cancellation exception from ThrowIfCancellationRequested is also caught here.
            // Cancellation therefore comes back as a failed ResultDto carrying its message rather
            // than as a thrown exception.
            return Result.Fail<ExternalLisVisitServiceDto>(ex.Message).ToResultDto();
        }
    }
    /// <summary>
    /// Adds services to an already registered visit. It resolves the visit through the mapping,
    /// checks the services against the branch's effective price plan, translates them into analyses
    /// with counts, and asks the adapter to attach them under that plan.
    /// </summary>
    public async Task<ResultDto> AddOrderServiceAsync(AddOrderServicesDto dto)
    {
        try
        {
            await _lisCoreAdapter.SetupSystemUserContextAsync();

            _logger.LogInformation(
                "ACL Service: Creating visit for external order {OrderId}, patient {OrderCode}, tenant {TenantName}",
                dto.OrderId, dto.OrderCode, _currentTenant.Name);

            var visitResult = await _externalOrderMappingManager.GetByExternalOrderIdAsync(dto.OrderId);
            // Fails when the order has no mapping, which happens when it was never registered
            // through CreateVisitAsync. The manager's errors are passed through unchanged.
            if (visitResult.IsFailed) return Result.Fail(visitResult.Errors).ToResultDto();

            long visitId = visitResult.Value.LisVisitId;

            // A failed call and an invalid result are handled separately. IsFailed means the check
            // itself could not run, while IsValid false means it ran and found services the plan
            // does not price.
            var effectivePricePlan = await _visitTranslator.CheckServicesAgainstEffectivePricePlanAsync(
                new CheckServicesValidityDto { BranchId = dto.BranchId, Services = dto.Services });
            if (effectivePricePlan.IsFailed) return Result.Fail(effectivePricePlan.Errors).ToResultDto();

            if (!effectivePricePlan.Value.IsValid)
                return Result.Fail(DescribeUnpricedServices(effectivePricePlan.Value)).ToResultDto();

            var analysisResult = await _visitTranslator.TranslateAddVisitAnalysesAsync(dto.Services);
            if (analysisResult.IsFailed) return Result.Fail(analysisResult.Errors).ToResultDto();
            var analysesWithCount = analysisResult.Value;

            // The plan id from the validity check is passed on, so the analyses are added under
            // the same plan the services were validated against.
            var result = await _lisCoreAdapter.AddVisitAnalysesAsync(visitId, effectivePricePlan.Value.EffectivePricePlanId, analysesWithCount);
            if (result.IsFailed) return Result.Fail(result.Errors).ToResultDto();

            return Result.Ok().ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while adding order services");
            return Result.Fail(ex.Message).ToResultDto();
        }
    }
    /// <summary>
    /// Resolves the visit for the external order and returns the sample ids the core reports for
    /// it. A missing mapping, a visit id of 0, or no samples each produce a failed result.
    /// </summary>
    public async Task<ResultDto<VisitSampleResultDto>> GetSampleIdsAsync(VisitSampleIdDto visitSampleIdDto, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Starting GetSampleIdsAsync for OrderCode: {OrderCode}", visitSampleIdDto.OrderCode);

        try
        {
            await _lisCoreAdapter.SetupSystemUserContextAsync();
            cancellationToken.ThrowIfCancellationRequested();

            _logger.LogDebug("Finding visit by external order id: {OrderId}", visitSampleIdDto.OrderId);

            var externalOrder = await _externalOrderMappingManager.GetByExternalOrderIdAsync(visitSampleIdDto.OrderId, cancellationToken);
            if (externalOrder.IsFailed)
            {
                return Result.Fail<VisitSampleResultDto>(externalOrder.Errors).ToResultDto();
            }

            // A mapping whose LisVisitId is 0 is treated as having no visit, even though the
            // lookup succeeded.
            if (externalOrder.Value.LisVisitId == 0)
            {
                _logger.LogWarning("Visit not found for external order Id: {OrderId}", visitSampleIdDto.OrderId);
                
                return Result.Fail<VisitSampleResultDto>($"Visit not found for external order Id: {visitSampleIdDto.OrderId}")
                             .ToResultDto();
            }

            var sampleIds = await _lisCoreAdapter.GetSampleIdAsync(externalOrder.Value.LisVisitId, cancellationToken);

            // A null or empty list from the adapter becomes the same localized failure, so callers
            // never receive an empty SampleIds list as success.
            if (sampleIds == null || !sampleIds.Any())
            {
                _logger.LogWarning("No samples found for VisitId: {VisitId}, OrderId: {OrderId}", externalOrder.Value.LisVisitId, visitSampleIdDto.OrderId);

                return Result.Fail<VisitSampleResultDto>(_localizer["Sample:SampleIdsRequired"]).ToResultDto();
            }

            _logger.LogDebug("Translating result for OrderId: {OrderId}", visitSampleIdDto.OrderId);

            var translateResultDto = new VisitSampleResultDto
            {
                SampleIds=sampleIds
            };

            if (translateResultDto.SampleIds.Count == 0)
            {
                _logger.LogWarning("GetSampleIdsAsync failed for OrderId: {OrderId}. Errors: {Errors}", visitSampleIdDto.OrderId);

                return Result.Fail<VisitSampleResultDto>(_localizer["Sample:SampleIdsRequired"]).ToResultDto();
            }

            return Result.Ok(translateResultDto).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occurred in GetSampleIdsAsync for OrderId: {OrderId}", visitSampleIdDto.OrderId);
            // Unlike the other methods, this one logs and rethrows. Callers see the exception
            // itself, including the cancellation exception.
            throw;
        }
    }
    /// <summary>
    /// Translates the cancel request, which yields the visit id, then cancels through the adapter
    /// and maps the returned status and the original input into a result dto. The normal path
    /// always returns Ok; whether the cancel succeeded is carried inside the dto.
    /// </summary>
    public async Task<ResultDto<CancelVisitAnalysisResultDto>> CancelVisitAnalysisAsync(ExternalCancelVisitAnalysisDto input)
    {
        try
        {
            await _lisCoreAdapter.SetupSystemUserContextAsync();

            _logger.LogInformation(
                "ACL Service: Cancelling visit analysis for OrderCode {OrderCode}, ServiceHisCodesCount {Count}",
                input.ExternalOrderCode, input.CanceledServices?.Count ?? 0);

            var translationResult = await _visitTranslator.TranslateCancelAsync(input);
            if (translationResult.IsFailed)
            {
                _logger.LogError(
                    "ACL Service: Translation failed for OrderCode {OrderCode}. Errors: {Errors}",
                    input.ExternalOrderCode, string.Join(", ", translationResult.Errors.Select(e => e.Message)));

                return Result.Fail<CancelVisitAnalysisResultDto>(translationResult.Errors).ToResultDto();
            }

            var translatedInput = translationResult.Value;
            // Returns a status value rather than a Result. A non-success status is not treated as
            // a failure here.
            var result = await _lisCoreAdapter.CancelVisitAnalysisAsync(translatedInput);

            _logger.LogInformation(
                "ACL Service: Cancel visit analysis result {Result} for VisitId {VisitId}",
                result, translatedInput.VisitId);

            var translatorResult = _visitTranslator.TranslateCancelResult(result,input);

            return Result.Ok(translatorResult).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error cancelling visit analysis for OrderCode {OrderCode}", input.ExternalOrderCode);

            // On an exception the translator is asked to describe the Exception status. Its
            // ErrorMessage becomes the failure text instead of the exception message.
            var exceptionResult = _visitTranslator.TranslateCancelResult(RegisterVisitStatus.Exception,input);

            return Result.Fail<CancelVisitAnalysisResultDto>(exceptionResult.ErrorMessage).ToResultDto();
        }
    }

    /// <summary>
    /// Validates the suspend request and translates external service ids and codes into LIS
    /// analysis codes for the visit. It then asks the adapter to suspend them, and unexpected
    /// exceptions are returned as a localized failure.
    /// </summary>
    public async Task<ResultDto> SuspendVisitAsync(SuspendVisitDto suspendVisitDto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Setup system user context
            await _lisCoreAdapter.SetupSystemUserContextAsync();
            cancellationToken.ThrowIfCancellationRequested();


            // Resolved lazily here and passed to the translator, so validation runs with the unit
            // of work obtained from the service provider.
            var unitOfWork = _lazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();

            // string.Join throws when ServiceIds or ServiceCodes is null. That exception is caught
            // below and returned as the unexpected-error failure.
            _logger.LogInformation(
                "ACL Service: Suspending visit for external order {OrderCode}, service IDs: {ServiceIds}, service codes: {ServiceCodes}",
                suspendVisitDto.OrderCode, 
                string.Join(",", suspendVisitDto.ServiceIds),
                string.Join(",", suspendVisitDto.ServiceCodes));

            // Validate input and translate external service IDs to LIS codes
            var validationResult = await _visitTranslator.ValidateAndTranslateSuspendVisitAsync(
                suspendVisitDto, unitOfWork, cancellationToken);

            if (validationResult.IsFailed)
            {
                return validationResult.ToResult().ToResultDto();
            }

            // The translator returns a tuple: the LIS visit id and the analysis codes to suspend.
            var (visitId, lisCodes) = validationResult.Value;

            _logger.LogInformation(
                "Suspending visit {VisitId} with {Count} analysis codes: {Codes}",
                visitId, lisCodes.Count, string.Join(",", lisCodes));

            // Call adapter to suspend visit
            var result = await _lisCoreAdapter.SuspendVisitAsync(visitId, lisCodes, cancellationToken);

            // The adapter reports only true or false, so a refusal gives a fixed localized message
            // with no detail.
            if (!result)
            {
                return Result.Fail(_localizer["Visit:FailedToSuspendVisit"]).ToResultDto();
            }

            _logger.LogInformation(
                "ACL Service: Visit suspended successfully for external order {OrderCode}, LIS analysis IDs: {LisCodes}",
                suspendVisitDto.OrderCode, string.Join(",", lisCodes));

            return Result.Ok().ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "ACL Service: Error suspending visit for external order {OrderCode}",
                suspendVisitDto.OrderCode);

            // The exception message is passed as a format argument of the localized text.
            return Result.Fail(_localizer["Visit:UnexpectedSuspendVisitError", ex.Message]).ToResultDto();
        }
    }
    /// <summary>
    /// Returns the visit's result time log. Every unsuccessful path, including an exception or
    /// cancellation, goes through CreateNullResult, so the translator decides what an empty answer
    /// looks like and this method never builds a failed ResultDto itself.
    /// </summary>
    public async Task<ResultDto<ResultVisitTimeLogDTO>> GetResultVisitTimeLogAsync(ExternalOrderDto visitTimeLog, CancellationToken cancellationToken = default)
    {
        try
        {
            await _lisCoreAdapter.SetupSystemUserContextAsync();
            cancellationToken.ThrowIfCancellationRequested();

            if (!IsValidInput(visitTimeLog))
            {
                _logger.LogWarning("Invalid input: OrderId is missing");
                return CreateNullResult();
            }

            // This lookup is made without the cancellation token.
            var visit =await _externalOrderMappingManager
                .GetByExternalOrderIdAsync(visitTimeLog.OrderId);
            if (!visit.IsSuccess || visit.Value == null)
            {
                _logger.LogWarning("Visit not found for order: {OrderId}", visitTimeLog.OrderId);
                return CreateNullResult();
            }

            long visitId = visit.Value.LisVisitId;
            // Rejects 0 and negative ids. For example, a mapping with LisVisitId 0 ends in
            // CreateNullResult before the adapter is called.
            if (!IsValidVisitId(visitId))
            {
                _logger.LogWarning("Invalid visit ID for order: {OrderCode}", visitTimeLog.OrderCode);
                return CreateNullResult();
            }

            var timeLogData = await _lisCoreAdapter.GetResultVisitTimeLogAsync(visitId, cancellationToken);
            if (timeLogData == null)
            {
                _logger.LogWarning("Time log not found for visit: {VisitId}", visitId);
                return CreateNullResult();
            }

            _logger.LogInformation("Retrieved time log for order: {OrderCode}", visitTimeLog.OrderCode);
            return  _visitTranslator.TranslateResultVisitTimeLog(timeLogData); 
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to retrieve time log for order: {OrderCode}", visitTimeLog?.OrderCode);
            return CreateNullResult();
        }
    }

    /// <summary>
    /// Collects the services marked not priced, naming each by ServiceName or by its ServiceId when
    /// the name is blank. For example, an unpriced service with an empty name and an unpriced
    /// service named B give the list "&lt;id&gt;, B". The list is logged with the plan and put into
    /// the localized message.
    /// </summary>
    private string DescribeUnpricedServices(CheckServicesValidityResultDto check)
    {
        var unpriced = check.Services
            .Where(x => !x.IsPriced)
            .Select(x => string.IsNullOrWhiteSpace(x.ServiceName) ? x.ServiceId.ToString() : x.ServiceName)
            .ToList();

        _logger.LogError(
            "Effective price plan {PricePlanId} ({PricePlanName}) does not price {Count} of the order's services: {Services}",
            check.EffectivePricePlanId, check.EffectivePricePlanName, unpriced.Count, string.Join(", ", unpriced));

        return _localizer["PricePlan:ServicesNotInEffectivePricePlan", check.EffectivePricePlanName, string.Join(", ", unpriced)];
    }

    /// <inheritdoc />
    public async Task<ResultDto<CheckServicesValidityResultDto>> CheckServicesValidityAsync(
        CheckServicesValidityDto input, CancellationToken cancellationToken = default)
    {
        await _lisCoreAdapter.SetupSystemUserContextAsync();
        cancellationToken.ThrowIfCancellationRequested();

        // Unlike AddOrderServiceAsync, a result with IsValid false is still returned as success.
        // Only a failed check call becomes a failure, so callers must inspect the dto.
        var result = await _visitTranslator.CheckServicesAgainstEffectivePricePlanAsync(input, cancellationToken);

        return result.IsFailed
            ? Result.Fail<CheckServicesValidityResultDto>(result.Errors).ToResultDto()
            : Result.Ok(result.Value).ToResultDto();
    }

    /// <inheritdoc />
    public async Task<ResultDto> CheckServiceValidityAsync(Guid serviceId, string serviceCode,
        Guid? coveragePlanId = null, CancellationToken cancellationToken = default)
    {
        await _lisCoreAdapter.SetupSystemUserContextAsync();
        cancellationToken.ThrowIfCancellationRequested();

        // The analysis id is resolved first through the external service mapping by id. If no
        // mapping exists, the translator looks it up by service code, and the not-found message is
        // returned only when both fail.
        int analysisId = 0;

        var externalServiceResult =  await _externalServiceMappingManager.GetByExternalServiceIdAsync(serviceId, cancellationToken);
      
        if (externalServiceResult.IsSuccess)
        {
            analysisId = externalServiceResult.Value.LisAnalysisId;
        }
        else
        {
            var analysisCheckResult = await _visitTranslator.CheckServiceExistsByServiceCode(serviceCode);
            if (analysisCheckResult.IsFailed)
            {
                return Result.Fail(_localizer["Service:ServiceNotFoundByIdOrCode"]).ToResultDto();
            }
            analysisId = analysisCheckResult.Value;

        }

        // A null or empty Guid coverage plan both mean no coverage plan, and the default price
        // plan is used instead.
        var hasCoveragePlan = coveragePlanId.HasValue && coveragePlanId.Value != Guid.Empty;
        var pricePlanId = hasCoveragePlan
          ? await _visitTranslator.GetPricePlanForCoveragePlanAsync(coveragePlanId!.Value, cancellationToken)
          : await _visitTranslator.GetPricePlanDefaultAsync();

        if (pricePlanId.IsFailed)

        {
            return Result.Fail(pricePlanId.Errors).ToResultDto();
        }


        // A false result gets a different message depending on the plan source. With a coverage
        // plan the message includes the resolved price plan id; with the default plan it does not.
        var checkService = await _lisCoreAdapter.CheckServiceValidityAsync(analysisId, pricePlanId.Value, cancellationToken);
        if (!checkService)
        {
            return Result.Fail(hasCoveragePlan ? 
                _localizer["Service:ServiceNotInPricePlan", pricePlanId.Value] :
                _localizer["Service:ServiceNotInDefaultPricePlan"]).ToResultDto();
            
        }
        return Result.Ok().ToResultDto();
    }

    /// <summary>
    /// Resolves the visit through the mapping, lets the translator build the payment input from the
    /// visit id, and submits it through the adapter. There is no try block, so exceptions reach the
    /// caller.
    /// </summary>
    public async Task<ResultDto> CollectMoneyAsync(ExternalOrderDto dto,CancellationToken cancellationToken = default)
    {
        await _lisCoreAdapter.SetupSystemUserContextAsync();
        cancellationToken.ThrowIfCancellationRequested();

        var externalOrderMappingEntity = await _externalOrderMappingManager
            .GetByExternalOrderIdAsync(dto.OrderId, cancellationToken);

        if (externalOrderMappingEntity.IsFailed)
        {
            return Result.Fail(externalOrderMappingEntity.Errors).ToResultDto();
        }

        var translationResult = await _visitTranslator.CollectMoneyAsync(externalOrderMappingEntity.Value.LisVisitId);
        if (translationResult.IsFailed) return Result.Fail(translationResult.Errors).ToResultDto();

        var result = await _lisCoreAdapter.CollectMoneyAsync(translationResult.Value);

        if (result.IsFailed) return Result.Fail(result.Errors).ToResultDto();

        return Result.Ok().ToResultDto();

    }

    /// <summary>
    /// The translator turns the request into a two-part tuple whose parts are passed unchanged to
    /// the adapter for report data. The data is then converted into print objects, and each step's
    /// failure is returned with its errors.
    /// </summary>
    public async Task<ResultDto<List<PrintResultObject>>> PrintReportAsync(ExternalPrintReportDto input)
    {
        try
        {
            await _lisCoreAdapter.SetupSystemUserContextAsync();

            _logger.LogInformation(
                "ACL Service: Printing report for OrderCode {OrderCode}, ServiceCodesCount {Count}",
                input.OrderCode, input.ServiceCodes?.Count ?? 0);

            var translateResult = await _visitTranslator.TranslatePrintReportAsync(input);
            if (translateResult.IsFailed) return Result.Fail<List<PrintResultObject>>(translateResult.Errors).ToResultDto();

            // Item1 and Item2 are passed in the order the translator produced them.
            var printDataDtoResult = await _lisCoreAdapter.GetVisitAnalysisReportDataAsync(translateResult.Value.Item1, translateResult.Value.Item2);
            if (printDataDtoResult.IsFailed) return Result.Fail<List<PrintResultObject>>(printDataDtoResult.Errors).ToResultDto();

            var printResultsObjectsResult = _visitTranslator.TranslatePrintReportResult(printDataDtoResult.Value);
            if (printResultsObjectsResult.IsFailed) return Result.Fail<List<PrintResultObject>>(printResultsObjectsResult.Errors).ToResultDto();

            return Result.Ok(printResultsObjectsResult.Value).ToResultDto();

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error printing report for OrderCode {OrderCode}", input.OrderCode);
            return Result.Fail<List<PrintResultObject>>(ex.Message).ToResultDto();
        }
    }
    /// <summary>
    /// Shares the translation and report-data steps with PrintReportAsync. It differs only in the
    /// last step, which converts the same data into test result dtos.
    /// </summary>
    public async Task<ResultDto<List<VisitAnalysisTestResultDto>>> GetVisitAnalysisTestResultDataAsync(ExternalPrintReportDto input)
    {
        try
        {
            await _lisCoreAdapter.SetupSystemUserContextAsync();

            _logger.LogInformation(
                "ACL Service: Getting test result data for OrderCode {OrderCode}, ServiceCodesCount {Count}",
                input.OrderCode, input.ServiceCodes?.Count ?? 0);

            var translateResult = await _visitTranslator.TranslatePrintReportAsync(input);

            if (translateResult.IsFailed) return Result.Fail<List<VisitAnalysisTestResultDto>>(translateResult.Errors).ToResultDto();

            var printDataDtoResult = await _lisCoreAdapter.GetVisitAnalysisReportDataAsync(translateResult.Value.Item1, translateResult.Value.Item2);

            if (printDataDtoResult.IsFailed) return Result.Fail<List<VisitAnalysisTestResultDto>>(printDataDtoResult.Errors).ToResultDto();

            var translateTestResult = _visitTranslator.TranslateVisitAnalysisTestResultData(printDataDtoResult.Value);

            if (translateTestResult.IsFailed)return Result.Fail<List<VisitAnalysisTestResultDto>>(translateTestResult.Errors).ToResultDto();

            return Result.Ok(translateTestResult.Value).ToResultDto();

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error getting test result data for OrderCode {OrderCode}", input.OrderCode);
            return Result.Fail<List<VisitAnalysisTestResultDto>>(ex.Message).ToResultDto();
        }
    }

    private bool IsValidInput(ExternalOrderDto visitTimeLog)
    {
            // Only null and an empty OrderId are rejected. OrderCode is used only in log messages.
            return visitTimeLog != null && visitTimeLog.OrderId != Guid.Empty;
    }

   private bool IsValidVisitId(long visitId)
    {
        return visitId > 0; 
    }

    private ResultDto<ResultVisitTimeLogDTO> CreateNullResult()
    {
        // Passes null to the translator, which decides the content of the empty time-log result.
        return _visitTranslator.TranslateResultVisitTimeLog(null);
    }
}

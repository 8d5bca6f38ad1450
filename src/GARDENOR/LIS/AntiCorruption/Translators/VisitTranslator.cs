/*
 * Translates external orders into LIS visit requests, and LIS visit outcomes back into external
 * results. TranslateAsync resolves patient, branch, optional doctor, price plan and services
 * through the mapping managers, in that order. It stops at the first failure and passes that
 * failure's errors on. Cancel, suspend and print work from an order code to the mapped LIS visit
 * and its analyses. Pricing checks, the amount owed and report text read LIS tables directly
 * through the unit of work.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using ElmeRenLISv2.Common;
using FluentResults;
using gardenor.lims;
using GARDENOR.LIS.AntiCorruption.Adapters;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Translators;

/// <summary>
/// Resolves orders to LIS visits (through the external order mapping) and services to LIS analyses
/// (through the service mappings). A branch's effective price plan is its own, else the LIS default.
/// </summary>
public class VisitTranslator : IVisitTranslator, ITransientDependency
{
    /// <summary>
    /// Used for direct reads of LIS tables such as analyses, price plans, branches and visits. The
    /// suspend method uses a unit of work passed in instead.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;
    private readonly IPatientMappingManager _patientMappingManager;
    private readonly IBranchMappingManager _branchMappingManager;
    private readonly IDoctorMappingManager _doctorMappingManager;
    private readonly ICoveragePlanMappingManager _coveragePlanMappingManager;
    private readonly IExternalServiceMappingManager _externalServiceMappingManager;
    private readonly IExternalOrderMappingManager _externalOrderMappingManager;
    /// <summary>
    /// Supplies the LIS default price plan id when a branch has no plan of its own.
    /// </summary>
    private readonly ILISCoveragePlanAdapter _coveragePlanAdapter;
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public VisitTranslator(
        IUnitOfWork unitOfWork,
        IPatientMappingManager patientMappingManager,
        IBranchMappingManager branchMappingManager,
        IDoctorMappingManager doctorMappingManager,
        ICoveragePlanMappingManager coveragePlanMappingManager,
        IExternalServiceMappingManager externalServiceMappingManager,
        IExternalOrderMappingManager externalOrderMappingManager,
        ILISCoveragePlanAdapter coveragePlanAdapter,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _unitOfWork = unitOfWork;
        _patientMappingManager = patientMappingManager;
        _branchMappingManager = branchMappingManager;
        _doctorMappingManager = doctorMappingManager;
        _coveragePlanMappingManager = coveragePlanMappingManager;
        _externalServiceMappingManager = externalServiceMappingManager;
        _externalOrderMappingManager = externalOrderMappingManager;
        _coveragePlanAdapter = coveragePlanAdapter;
        _localizer = localizer;
    }

    public async Task<Result<AddVisitDTO>> TranslateAsync(ExternalVisitDto externalDto, CancellationToken cancellationToken = default)
    {
        // The patient is matched by external code here, not by external id as in the patient
        // translator.
        var patient = await _patientMappingManager.GetByExternalPatientCodeAsync(externalDto.PatientCode, cancellationToken);
        if (patient.IsFailed) return Result.Fail<AddVisitDTO>(patient.Errors);

        var branch = await _branchMappingManager.GetByExternalBranchIdAsync(externalDto.BranchId, cancellationToken);
        if (branch.IsFailed) return Result.Fail<AddVisitDTO>(branch.Errors);

        int? doctorId = null;
        // The doctor is optional: no external doctor id leaves DoctorId null. An id without a
        // mapping, though, fails the whole translation.
        if (externalDto.DoctorId is Guid externalDoctorId)
        {
            var doctor = await _doctorMappingManager.GetByExternalDoctorIdAsync(externalDoctorId, cancellationToken);
            if (doctor.IsFailed) return Result.Fail<AddVisitDTO>(doctor.Errors);
            doctorId = doctor.Value.LisDoctorId;
        }

        // A coverage plan takes precedence: when one is given, the branch's plan and the default
        // are never consulted. An unmapped coverage plan fails even if the branch has a plan.
        var pricePlanId = externalDto.CoveragePlanId is Guid coveragePlanId
            ? await GetPricePlanForCoveragePlanAsync(coveragePlanId, cancellationToken)
            : await GetEffectivePricePlanIdAsync(branch.Value.LisBranchId, cancellationToken);
        if (pricePlanId.IsFailed) return Result.Fail<AddVisitDTO>(pricePlanId.Errors);

        // Services are translated last, so an unmapped service is reported only after patient,
        // branch, doctor and price plan have all resolved.
        var analyses = await TranslateAddVisitAnalysesAsync(externalDto.Services);
        if (analyses.IsFailed) return Result.Fail<AddVisitDTO>(analyses.Errors);

        // A missing order mapping is not an error: the DTO goes out with VisitId 0 and a null HIS
        // code. A mapped order carries its LIS visit id and HIS code.
        var order = await _externalOrderMappingManager.GetByExternalOrderIdAsync(externalDto.ExternalOrderId, cancellationToken);
        return Result.Ok(new AddVisitDTO
        {
            VisitId = order.IsSuccess ? order.Value.LisVisitId : 0,
            VisitHISCode = order.IsSuccess ? order.Value.LisVisitHisCode : null,
            PatientId = patient.Value.LisPatientId,
            HospitalBranchId = branch.Value.LisBranchId,
            DoctorId = doctorId,
            PricePlanId = pricePlanId.Value,
            Analyses = analyses.Value
        });
    }

    /// <summary>
    /// Only Ok succeeds; any other status fails with a message looked up by the status name. The
    /// visit id and HIS code are read from the DTO as it stands after the LIS call.
    /// </summary>
    public Result<ExternalLisVisitServiceDto> TranslateResult(RegisterVisitStatus status, AddVisitDTO addVisitDto) =>
        status == RegisterVisitStatus.Ok
            ? Result.Ok(new ExternalLisVisitServiceDto { LisVisitId = addVisitDto.VisitId, LisVisitHisCode = addVisitDto.VisitHISCode })
            : Result.Fail<ExternalLisVisitServiceDto>(StatusMessage(status));

    public async Task<Result<CheckServicesValidityResultDto>> CheckServicesAgainstEffectivePricePlanAsync(CheckServicesValidityDto input, CancellationToken cancellationToken = default)
    {
        var branch = await _branchMappingManager.GetByExternalBranchIdAsync(input.BranchId, cancellationToken);
        if (branch.IsFailed) return Result.Fail<CheckServicesValidityResultDto>(branch.Errors);

        // The branch's own plan or the default is always used here, since this check takes no
        // coverage plan.
        var pricePlanId = await GetEffectivePricePlanIdAsync(branch.Value.LisBranchId, cancellationToken);
        if (pricePlanId.IsFailed) return Result.Fail<CheckServicesValidityResultDto>(pricePlanId.Errors);

        var mappings = await GetServiceMappingsAsync(input.Services, cancellationToken);
        if (mappings.IsFailed) return Result.Fail<CheckServicesValidityResultDto>(mappings.Errors);

        // Each mapped service runs its own Analyses and AnalysisPricePlans queries. A missing
        // analysis only leaves the name null; it does not fail the check.
        var services = mappings.Value.Select(m => new ServiceValidityDto
        {
            ServiceId = m.ExternalServiceId,
            ServiceName = _unitOfWork.Analyses.FirstOrDefault(a => a.Id == m.LisAnalysisId)?.Name,
            IsPriced = _unitOfWork.AnalysisPricePlans.Any(p => p.PricePlanId == pricePlanId.Value && p.AnalysisId == m.LisAnalysisId)
        }).ToList();

        return Result.Ok(new CheckServicesValidityResultDto
        {
            IsValid = services.All(s => s.IsPriced),
            EffectivePricePlanId = pricePlanId.Value,
            EffectivePricePlanName = _unitOfWork.PricePlans.First(p => p.Id == pricePlanId.Value).Name,
            Services = services
        });
    }

    public async Task<Result<List<AnalysisWithCountDTO>>> TranslateAddVisitAnalysesAsync(List<OrderServiceDto> services)
    {
        // No cancellation token is passed, so the mapping lookup runs with the default token.
        var mappings = await GetServiceMappingsAsync(services);
        if (mappings.IsFailed) return Result.Fail<List<AnalysisWithCountDTO>>(mappings.Errors);

        // Zip pairs services and mappings by position, which works because GetServiceMappingsAsync
        // returns one mapping per service, in order. For example, services A with count 2 and B
        // with count 1, mapped to analyses 10 and 20, give (10, 2) and (20, 1).
        return Result.Ok(services
            .Zip(mappings.Value, (s, m) => new AnalysisWithCountDTO { AnalysisId = m.LisAnalysisId, Count = s.Count })
            .ToList());
    }

    public async Task<Result<CancelVisitAnalysisDTO>> TranslateCancelAsync(ExternalCancelVisitAnalysisDto input)
    {
        // Canceled services are identified by their HIS codes, and each one is resolved to a LIS
        // analysis id.
        var resolved = await ResolveOrderAnalysesAsync(input.ExternalOrderCode, input.CanceledServices);
        return resolved.IsFailed
            ? Result.Fail<CancelVisitAnalysisDTO>(resolved.Errors)
            : Result.Ok(new CancelVisitAnalysisDTO { VisitId = resolved.Value.VisitId, AnalysisIds = resolved.Value.AnalysisIds });
    }

    /// <summary>
    /// The input is not read; the status alone decides the outcome.
    /// </summary>
    public CancelVisitAnalysisResultDto TranslateCancelResult(RegisterVisitStatus status, ExternalCancelVisitAnalysisDto input) =>
        status == RegisterVisitStatus.Ok
            ? new CancelVisitAnalysisResultDto { Success = true }
            : new CancelVisitAnalysisResultDto { Success = false, ErrorMessage = StatusMessage(status) };

    /// <summary>The order's visit, and the LIS codes of the mapped ServiceIds followed by the ServiceCodes as given.</summary>
    public async Task<Result<(long VisitId, List<string> AnalysisCodes)>> ValidateAndTranslateSuspendVisitAsync(SuspendVisitDto input, IUnitOfWork unitOfWork, CancellationToken cancellationToken = default)
    {
        var order = await _externalOrderMappingManager.GetByExternalOrderCodeAsync(input.OrderCode, cancellationToken);
        if (order.IsFailed) return Result.Fail<(long, List<string>)>(order.Errors);

        var mappings = await _externalServiceMappingManager.GetByExternalServiceIdsAsync(input.ServiceIds, cancellationToken);
        if (mappings.IsFailed) return Result.Fail<(long, List<string>)>(mappings.Errors);

        // Uses the unitOfWork parameter. Mapped codes come in the Analyses table's order, not the
        // ServiceIds order, and an analysis mapped twice appears once. The ServiceCodes are
        // appended unchanged, duplicates included.
        var codes = unitOfWork.Analyses
            .Where(a => mappings.Value.Any(m => m.LisAnalysisId == a.Id))
            .Select(a => a.Code)
            .Concat(input.ServiceCodes)
            .ToList();
        return Result.Ok((order.Value.LisVisitId, codes));
    }

    /// <summary>
    /// A null time log becomes a localized not-found failure; otherwise the log passes through
    /// unchanged before conversion with ToResultDto.
    /// </summary>
    public ResultDto<ResultVisitTimeLogDTO> TranslateResultVisitTimeLog(ResultVisitTimeLogDTO? timeLog) =>
        (timeLog == null
            ? Result.Fail<ResultVisitTimeLogDTO>(_localizer["Visit:TimeLogNotFound"])
            : Result.Ok(timeLog)).ToResultDto();

    public Task<Result<int>> CheckServiceExistsByServiceCode(string serviceCode)
    {
        // Matches the LIS analysis code exactly and returns that analysis's id.
        var analysis = _unitOfWork.Analyses.FirstOrDefault(a => a.Code == serviceCode);
        return Task.FromResult(analysis == null
            ? Result.Fail<int>(_localizer["Service:AnalysisNotFoundByCode", serviceCode])
            : Result.Ok(analysis.Id));
    }

    public async Task<Result<int>> GetPricePlanForCoveragePlanAsync(Guid coveragePlanId, CancellationToken cancellationToken = default)
    {
        var mapping = await _coveragePlanMappingManager.GetByExternalCoveragePlanIdAsync(coveragePlanId, cancellationToken);
        // Only the coverage plan mapping is consulted here, with no fallback to a branch plan or
        // the default plan.
        return mapping.IsFailed ? Result.Fail<int>(mapping.Errors) : Result.Ok(mapping.Value.LisPricePlanId);
    }

    public Task<Result<int>> GetPricePlanDefaultAsync() => _coveragePlanAdapter.GetDefaultPricePlanIdAsync();

    public Task<Result<CollectMoneyDTO>> CollectMoneyAsync(long visitId)
    {
        var visit = _unitOfWork.Visits.FirstOrDefault(v => v.Id == visitId);
        if (visit == null)
            return Task.FromResult(Result.Fail<CollectMoneyDTO>(_localizer["Visit:VisitNotFound", visitId]));

        // Only Active analyses count. For example, analyses priced 50 with count 2 and 30 with
        // count 1 total 130; with 100 already paid, Amount is 30. A visit paid beyond its total
        // gives a negative amount.
        var total = _unitOfWork.VisitAnalyses
            .Where(a => a.VisitId == visitId && a.Status == VisitAnalysisStatus.Active)
            .Sum(a => a.Price * a.Count);
        return Task.FromResult(Result.Ok(new CollectMoneyDTO { VisitId = visitId, Amount = total - visit.PaidAmount }));
    }

    public Task<Result<(long VisitId, List<int> AnalysisIds)>> TranslatePrintReportAsync(ExternalPrintReportDto input) =>
        ResolveOrderAnalysesAsync(input.OrderCode, input.ServiceCodes);

    /// <summary>
    /// Each report row becomes one print object whose Content joins five lines with a newline.
    /// TrimEnd drops the trailing space when Unit is null or empty, so Result 5.2 with no unit
    /// prints as "Result: 5.2".
    /// </summary>
    public Result<List<PrintResultObject>> TranslatePrintReportResult(List<VisitAnalysisReportDataDTO> reportData) =>
        Result.Ok(reportData.Select(r => new PrintResultObject
        {
            Title = $"{r.AnalysisName} ({r.AnalysisCode})",
            Content = string.Join("\n",
                $"Visit: {r.VisitHISCode}",
                $"Patient: {r.PatientName}",
                $"Sample: {r.SampleId}",
                $"Status: {r.Status}",
                $"Result: {r.Result} {r.Unit}".TrimEnd())
        }).ToList());

    /// <summary>
    /// A null Result or Unit becomes an empty string, and Status is rendered by its ToString name.
    /// </summary>
    public Result<List<VisitAnalysisTestResultDto>> TranslateVisitAnalysisTestResultData(List<VisitAnalysisReportDataDTO> reportData) =>
        Result.Ok(reportData.Select(r => new VisitAnalysisTestResultDto
        {
            AnalysisCode = r.AnalysisCode,
            AnalysisName = r.AnalysisName,
            Status = r.Status.ToString(),
            Result = r.Result ?? string.Empty,
            Unit = r.Unit ?? string.Empty
        }).ToList());

    /// <summary>
    /// The localization key is "VisitStatus:" followed by the enum member's name.
    /// </summary>
    private string StatusMessage(RegisterVisitStatus status) => _localizer[$"VisitStatus:{status}"];

    /// <summary>The branch's own price plan, else the LIS default plan.</summary>
    private async Task<Result<int>> GetEffectivePricePlanIdAsync(int lisBranchId, CancellationToken cancellationToken)
    {
        // The branch row is read by its LIS id. A mapped LIS branch id with no row fails with the
        // branch-not-found message.
        var branch = _unitOfWork.HospitalBranches.FirstOrDefault(b => b.Id == lisBranchId);
        if (branch == null) return Result.Fail<int>(_localizer["Branch:BranchNotFound", lisBranchId]);

        return branch.PricePlanId is int pricePlanId
            ? Result.Ok(pricePlanId)
            : await _coveragePlanAdapter.GetDefaultPricePlanIdAsync(cancellationToken);
    }

    /// <summary>The mapping of each service, in the services' order; fails naming the first unmapped one.</summary>
    private async Task<Result<List<ExternalServiceMappingEntity>>> GetServiceMappingsAsync(List<OrderServiceDto> services, CancellationToken cancellationToken = default)
    {
        // All ids are looked up in one batch call, and a failure from it is returned unchanged. A
        // duplicated service id gets the same mapping each time, so the list keeps the services'
        // length, which the Zip in TranslateAddVisitAnalysesAsync relies on.
        var mappings = await _externalServiceMappingManager.GetByExternalServiceIdsAsync(services.Select(s => s.ServiceId).ToList(), cancellationToken);
        return mappings.IsFailed
            ? mappings
            : Result.Ok(services.Select(s => mappings.Value.First(m => m.ExternalServiceId == s.ServiceId)).ToList());
    }

    /// <summary>The visit of the order with this code, and the LIS analyses of the given service HIS codes.</summary>
    private async Task<Result<(long VisitId, List<int> AnalysisIds)>> ResolveOrderAnalysesAsync(string orderCode, List<string>? serviceHisCodes)
    {
        // Called without a cancellation token, since neither caller passes one in.
        var order = await _externalOrderMappingManager.GetByExternalOrderCodeAsync(orderCode);
        if (order.IsFailed) return Result.Fail<(long, List<int>)>(order.Errors);

        var analysisIds = new List<int>();
        // A null code list yields no analysis ids. Codes are resolved one at a time, and the first
        // failing code fails the whole call, so a partial list is never returned.
        foreach (var code in serviceHisCodes ?? new List<string>())
        {
            var mapping = await _externalServiceMappingManager.GetByLisAnalysisHisCodeAsync(code);
            if (mapping.IsFailed) return Result.Fail<(long, List<int>)>(mapping.Errors);
            analysisIds.Add(mapping.Value.LisAnalysisId);
        }

        return Result.Ok((order.Value.LisVisitId, analysisIds));
    }
}

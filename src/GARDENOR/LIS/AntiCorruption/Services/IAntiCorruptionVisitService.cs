/*
 * Declares the visit operations offered to the external system: creating a visit, adding order
 * services, reading sample ids and time logs, cancelling analyses, suspending, checking service
 * validity, collecting money and printing reports or test results.
 */
using CureMedLISv2.Common.DTO;
using GARDENOR.LIS.AntiCorruption.DTOs;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IAntiCorruptionVisitService : IApplicationService
{
    Task<ResultDto<ExternalLisVisitServiceDto>> CreateVisitAsync(ExternalVisitDto externalDto, CancellationToken cancellationToken = default);

    /// <summary>
    /// This and the cancel, print and test-result methods take no CancellationToken.
    /// </summary>
    Task<ResultDto> AddOrderServiceAsync(AddOrderServicesDto dto);

    Task<ResultDto<VisitSampleResultDto>> GetSampleIdsAsync(VisitSampleIdDto visitSampleIdDto, CancellationToken cancellationToken = default);

    Task<ResultDto<CancelVisitAnalysisResultDto>> CancelVisitAnalysisAsync(ExternalCancelVisitAnalysisDto input);

    Task<ResultDto> SuspendVisitAsync(SuspendVisitDto suspendVisitDto, CancellationToken cancellationToken = default);

    Task<ResultDto<ResultVisitTimeLogDTO>> GetResultVisitTimeLogAsync(ExternalOrderDto visitTimeLog, CancellationToken cancellationToken = default);

    /// <summary>
    /// Two validity checks exist: a batch form taking a DTO, and a single form taking the service
    /// Guid and code with an optional coverage plan Guid defaulting to null.
    /// </summary>
    Task<ResultDto<CheckServicesValidityResultDto>> CheckServicesValidityAsync(CheckServicesValidityDto input, CancellationToken cancellationToken = default);

    Task<ResultDto> CheckServiceValidityAsync(Guid serviceId, string serviceCode, Guid? coveragePlanId = null, CancellationToken cancellationToken = default);

    Task<ResultDto> CollectMoneyAsync(ExternalOrderDto dto, CancellationToken cancellationToken = default);

    Task<ResultDto<List<PrintResultObject>>> PrintReportAsync(ExternalPrintReportDto input);

    Task<ResultDto<List<VisitAnalysisTestResultDto>>> GetVisitAnalysisTestResultDataAsync(ExternalPrintReportDto input);
}

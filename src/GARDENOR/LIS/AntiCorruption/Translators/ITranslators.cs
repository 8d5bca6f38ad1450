/*
 * Declares the translator contracts that convert external DTOs into LIS DTOs, and LIS outcomes
 * back into external results. Most methods return a FluentResults Result, so a failed lookup comes
 * back as errors rather than a thrown exception. Translation and result mapping are separate
 * calls: a caller translates, runs the LIS operation, then passes the LIS DTO or status to a
 * result method.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.CommonViewModels;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using ElmeRenLISv2.Common.DTO;
using FluentResults;
using gardenor.lims;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.DTOs.AclDoctor;
using GARDENOR.LIS.AntiCorruption.DTOs.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.Entities;

namespace GARDENOR.LIS.AntiCorruption.Translators;

public interface IBranchTranslator
{
    Task<Result<HospitalBranchDTO>> TranslateForCreateBranchAsync(ExternalBranchDto input, CancellationToken cancellationToken = default);

    Task<Result<HospitalBranchDTO>> TranslateForEditBranchAsync(ExternalBranchDto input, CancellationToken cancellationToken = default);
}

public interface IDoctorTranslator
{
    Task<Result<DoctorDTO>> TranslateForCreateDoctorAsync(CreateExternalDoctorDto input, CancellationToken cancellationToken = default);

    Task<Result<DoctorDTO>> TranslateForEditDoctorAsync(UpdateExternalDoctorDto input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Turns the LIS registration status for a doctor into success or a failure.
    /// </summary>
    Result TranslateResult(RegisterDoctorStatus status, DoctorDTO doctorDto);
}

public interface IPatientTranslator
{
    /// <summary>(result, null) when the external patient is already mapped, else (empty result, LIS DTO).</summary>
    Task<Result<(CreatePatientResultDto Result, PatientDTO? Patient)>> TranslatePatientAsync(ExternalPatientDto externalDto, CancellationToken cancellationToken = default);

    Task<Result<PatientDTO>> TranslateUpdatePatientAsync(ExternalPatientDto externalDto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Fills the result left empty by TranslatePatientAsync from the patient DTO, once the LIS call
    /// is done.
    /// </summary>
    Task<Result<CreatePatientResultDto>> TranslatePatientResultAsync(CreatePatientResultDto resultDto, PatientDTO patientDto, CancellationToken cancellationToken = default);

    Task<Result<UpdatePatientResultDto>> TranslateUpdatePatientResultAsync(UpdatePatientResultDto resultDto, PatientDTO patientDto, CancellationToken cancellationToken = default);
}

/// <summary>
/// Follows the patient contract, except that create and update results share one type,
/// UserResultDto.
/// </summary>
public interface IUserTranslator
{
    /// <summary>(result, null) when the external user is already mapped, else (empty result, LIS DTO).</summary>
    Task<Result<(UserResultDto Result, UserDTO? User)>> TranslateUserAsync(ExternalCreateUserDto externalDto, CancellationToken cancellationToken = default);

    Task<Result<UserDTO>> TranslateUpdateUserAsync(ExternalUpdateUserDto externalDto, CancellationToken cancellationToken = default);

    Task<Result<UserResultDto>> TranslateUserResultAsync(UserResultDto resultDto, UserDTO userDto, CancellationToken cancellationToken = default);

    Task<Result<UserResultDto>> TranslateUpdateUserResultAsync(UserResultDto resultDto, UserDTO userDto, CancellationToken cancellationToken = default);
}

/// <summary>
/// Neither method takes a cancellation token. The children are mappings whose LIS analysis ids
/// become the analysis's children.
/// </summary>
public interface IServiceTranslator
{
    Task<Result<AnalysisDTO>> TranslateAddAnalysesAsync(AddExternalServiceDto input, List<ExternalServiceMappingEntity> children);

    Task<Result<AnalysisDTO>> TranslateUpdateAnalysesAsync(UpdateExternalServiceDto input, List<ExternalServiceMappingEntity> children);
}

public interface IVisitTranslator
{
    Task<Result<AddVisitDTO>> TranslateAsync(ExternalVisitDto externalDto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Turns the LIS status of a visit registration into the LIS visit id and HIS code, or into a
    /// failure.
    /// </summary>
    Result<ExternalLisVisitServiceDto> TranslateResult(RegisterVisitStatus status, AddVisitDTO addVisitDto);

    /// <summary>
    /// Checks every requested service against the price plan the order's branch would use.
    /// </summary>
    Task<Result<CheckServicesValidityResultDto>> CheckServicesAgainstEffectivePricePlanAsync(CheckServicesValidityDto input, CancellationToken cancellationToken = default);

    Task<Result<List<AnalysisWithCountDTO>>> TranslateAddVisitAnalysesAsync(List<OrderServiceDto> services);

    Task<Result<CancelVisitAnalysisDTO>> TranslateCancelAsync(ExternalCancelVisitAnalysisDto input);

    /// <summary>
    /// Returns a plain result DTO rather than a Result, so a failed cancel is reported inside that
    /// DTO.
    /// </summary>
    CancelVisitAnalysisResultDto TranslateCancelResult(RegisterVisitStatus status, ExternalCancelVisitAnalysisDto input);

    /// <summary>
    /// Reads analyses through the unit of work passed in as a parameter.
    /// </summary>
    Task<Result<(long VisitId, List<string> AnalysisCodes)>> ValidateAndTranslateSuspendVisitAsync(SuspendVisitDto input, IUnitOfWork unitOfWork, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the gardenor ResultDto directly, not a FluentResults Result.
    /// </summary>
    ResultDto<ResultVisitTimeLogDTO> TranslateResultVisitTimeLog(ResultVisitTimeLogDTO? timeLog);

    /// <summary>
    /// Returns the analysis id for a code, or a failure when no analysis has that code.
    /// </summary>
    Task<Result<int>> CheckServiceExistsByServiceCode(string serviceCode);

    Task<Result<int>> GetPricePlanForCoveragePlanAsync(Guid coveragePlanId, CancellationToken cancellationToken = default);

    Task<Result<int>> GetPricePlanDefaultAsync();

    /// <summary>What the visit still owes: its active analyses' price × count, less what was paid.</summary>
    Task<Result<CollectMoneyDTO>> CollectMoneyAsync(long visitId);

    /// <summary>
    /// Resolves an order code and service codes to the LIS visit id and the analysis ids to print.
    /// </summary>
    Task<Result<(long VisitId, List<int> AnalysisIds)>> TranslatePrintReportAsync(ExternalPrintReportDto input);

    Result<List<PrintResultObject>> TranslatePrintReportResult(List<VisitAnalysisReportDataDTO> reportData);

    Result<List<VisitAnalysisTestResultDto>> TranslateVisitAnalysisTestResultData(List<VisitAnalysisReportDataDTO> reportData);
}

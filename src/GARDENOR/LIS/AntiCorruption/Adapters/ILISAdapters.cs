/*
 * Declares the ports through which the anti-corruption layer reads and writes the LIS, one
 * interface per area: visits, branches, price plans, insurers, doctors, patients, users and
 * analyses. Most calls return a FluentResults Result whose failure carries a localized message.
 * Visit and doctor calls instead report some not-found outcomes as a status value inside a
 * successful Result. The core, price plan, insurer and patient ports also expose
 * SetupSystemUserContextAsync, which sets the unit of work's current user; CreateVisitAsync reads
 * that user as the visit's RegisteredBy.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.CommonViewModels;
using CureMedLISv2.Common.DTO;
using ElmeRenLISv2.Common.DTO;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs.CoveragePlanMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.InsuranceProviderMapping;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

/// <summary>
/// Tells a caller of UpsertAnalysisPricePlanAsync whether a new analysis price row was created or
/// an existing row had its prices overwritten.
/// </summary>
public enum AnalysisPricePlanUpsertOutcome
{
    Added,
    Updated
}

public interface ILISCoreAdapter
{
    Task SetupSystemUserContextAsync();

    /// <summary>
    /// Patient, branch or analysis lookups that miss come back as RegisterVisitStatus values inside
    /// an Ok result, not as failures; on Ok the DTO holds the new visit's id and HIS code.
    /// </summary>
    Task<Result<RegisterVisitStatus>> CreateVisitAsync(AddVisitDTO addVisitDto, CancellationToken cancellationToken = default);

    Task<Result> AddVisitAnalysesAsync(long visitId, int pricePlanId, List<AnalysisWithCountDTO> analyses);

    Task<List<string>> GetSampleIdAsync(long visitId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a bare status with no Result wrapper; when any requested analysis id is not on the
    /// visit, nothing is cancelled.
    /// </summary>
    Task<RegisterVisitStatus> CancelVisitAnalysisAsync(CancelVisitAnalysisDTO cancelVisitAnalysisDto);

    /// <summary>
    /// Matches analyses by their code rather than by id.
    /// </summary>
    Task<bool> SuspendVisitAsync(long visitId, List<string> analysisCodes, CancellationToken cancellationToken = default);

    Task<ResultVisitTimeLogDTO?> GetResultVisitTimeLogAsync(long visitId, CancellationToken cancellationToken = default);

    Task<bool> CheckServiceValidityAsync(int analysisId, int pricePlanId, CancellationToken cancellationToken = default);

    Task<Result> CollectMoneyAsync(CollectMoneyDTO collectMoneyDto);

    /// <summary>
    /// An empty analysisIds list selects every analysis on the visit.
    /// </summary>
    Task<Result<List<VisitAnalysisReportDataDTO>>> GetVisitAnalysisReportDataAsync(long visitId, List<int> analysisIds);
}

public interface ILISBranchAdapter
{
    Task<Result<int>> CreateBranchAsync(HospitalBranchDTO branchDto, CancellationToken cancellationToken = default);

    Task<Result> UpdateBranchAsync(HospitalBranchDTO branchDto, CancellationToken cancellationToken = default);

    /// <summary>
    /// The tuple counts the price plans newly linked to the branch and those unlinked from it.
    /// </summary>
    Task<Result<(int Linked, int Unlinked)>> SyncBranchPricePlansAsync(int lisBranchId, List<int> lisPricePlanIds, CancellationToken cancellationToken = default);
}

public interface ILISCoveragePlanAdapter
{
    Task SetupSystemUserContextAsync();

    /// <summary>
    /// hospitalBranchIds is a comma-separated list of LIS branch ids, the same text that
    /// SyncBranchPricePlansAsync later splits and rewrites.
    /// </summary>
    Task<Result<int>> CreatePricePlanAsync(ExternalCoveragePlanDto externalDto, int lisInsuranceCompanyId, string hospitalBranchIds, CancellationToken cancellationToken = default);

    Task<Result> UpdatePricePlanAsync(ExternalCoveragePlanDto externalDto, int lisPricePlanId, int lisInsuranceCompanyId, string hospitalBranchIds, CancellationToken cancellationToken = default);

    Task<Result<AnalysisPricePlanUpsertOutcome>> UpsertAnalysisPricePlanAsync(int pricePlanId, int analysisId, decimal patientPrice, decimal coveragePrice, CancellationToken cancellationToken = default);

    /// <summary>
    /// The bool tells whether any row was removed; a row that was never there still gives a
    /// success.
    /// </summary>
    Task<Result<bool>> DeleteAnalysisPricePlanAsync(int pricePlanId, int analysisId, CancellationToken cancellationToken = default);

    Task<Result<List<int>>> GetAnalysisIdsForPricePlanAsync(int pricePlanId, CancellationToken cancellationToken = default);

    Task<Result<int>> GetDefaultPricePlanIdAsync(CancellationToken cancellationToken = default);
}

public interface ILISInsuranceProviderAdapter
{
    Task SetupSystemUserContextAsync();

    Task<Result<int>> CreateInsuranceCompanyAsync(ExternalInsuranceProviderDto externalDto, CancellationToken cancellationToken = default);

    Task<Result> UpdateInsuranceCompanyAsync(ExternalInsuranceProviderDto externalDto, int lisInsuranceCompanyId, CancellationToken cancellationToken = default);
}

public interface ILISDoctorAdapter
{
    /// <summary>Sets DoctorId on the DTO to the new LIS doctor's id.</summary>
    Task<Result<RegisterDoctorStatus>> CreateDoctorAsync(DoctorDTO doctorDto, CancellationToken cancellationToken = default);

    Task<Result<RegisterDoctorStatus>> UpdateDoctorAsync(DoctorDTO doctorDto, CancellationToken cancellationToken = default);
}

public interface ILISPatientAdapter
{
    Task SetupSystemUserContextAsync();

    /// <summary>
    /// The shown implementation also writes the new id back into the DTO's PatientId.
    /// </summary>
    Task<Result<int>> CreatePatientAsync(PatientDTO patientDto, CancellationToken cancellationToken = default);

    Task<Result<int>> UpdatePatientAsync(PatientDTO patientDto, CancellationToken cancellationToken = default);

    Task<Result<List<int>>> GetAllPatientIdsAsync(CancellationToken cancellationToken = default);

    Task<Result<string>> GetPatientHISCodeAsync(int patientId, CancellationToken cancellationToken = default);
}

public interface ILISUserAdapter
{
    Task<Result<List<int>>> GetAllUserIdsAsync(CancellationToken cancellationToken = default);

    Task<Result<int>> CreateUserAsync(UserDTO userDto, CancellationToken cancellationToken = default);

    Task<Result> UpdateUserAsync(UserDTO userDto, CancellationToken cancellationToken = default);

    Task<Result> UpdateStatusAsync(int lisUserId, bool isActive, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the user's whole branch list with the given ids.
    /// </summary>
    Task<Result> UpdateBranchAsync(int lisUserId, List<int> lisBranchIds, CancellationToken cancellationToken = default);
}

public interface ILISServiceAdabter
{
    Task<Result<int>> AddAnalysisAsync(AnalysisDTO analysisDto);

    Task<Result> UpdateAnalysisAsync(AnalysisDTO analysisDto);

    /// <summary>
    /// Removes the analyses together with their price plan rows; ids that match nothing are
    /// ignored.
    /// </summary>
    Task<Result> DeletedAnalysisAsync(List<int> analysisIds);
}

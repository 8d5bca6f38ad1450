/*
 * Handles visit work in the LIS: registering a visit with its analyses, adding, cancelling and
 * suspending analyses, recording payments, and reading sample ids, time logs and report rows.
 * Entities are looked up in the unit of work's collections and changed in place. Visit lookups
 * share FindVisit, analysis rows are created only by AddAnalyses, and status changes go through
 * SetStatus, which also stamps the change time. Depending on the method, a missing entity comes
 * back as a status value, false, null or a failed Result with a localized message.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.Entities;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using ElmeRenLISv2.Common;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

public class LISCoreAdapter : LISAdapterBase, ILISCoreAdapter, ITransientDependency
{
    public LISCoreAdapter(IUnitOfWork unitOfWork, IStringLocalizer<AntiCorruptionResource> localizer) : base(unitOfWork, localizer)
    {
    }

    public Task<Result<RegisterVisitStatus>> CreateVisitAsync(AddVisitDTO addVisitDto, CancellationToken cancellationToken = default)
    {
        // The patient is checked before the branch, so a request missing both reports
        // PatientNotFound.
        if (UnitOfWork.Patients.All(p => p.Id != addVisitDto.PatientId))
            return Task.FromResult(Result.Ok(RegisterVisitStatus.PatientNotFound));
        if (UnitOfWork.HospitalBranches.All(b => b.Id != addVisitDto.HospitalBranchId))
            return Task.FromResult(Result.Ok(RegisterVisitStatus.BranchNotFound));

        var visit = new Visit
        {
            Id = UnitOfWork.NewId<Visit>(),
            PatientId = addVisitDto.PatientId,
            HospitalBranchId = addVisitDto.HospitalBranchId,
            DoctorId = addVisitDto.DoctorId,
            PricePlanId = addVisitDto.PricePlanId,
            RegisteredAt = DateTime.Now,
            RegisteredBy = UnitOfWork.CurrentUserId
        };
        // The HIS code is V plus the id padded to six digits: id 17 gives V000017, and longer ids
        // keep all their digits.
        visit.HISCode = $"V{visit.Id:D6}";
        // Analyses are checked and added before the visit itself; when one is unknown, AddAnalyses
        // adds no rows and the visit is not added either.
        if (AddAnalyses(visit.Id, addVisitDto.PricePlanId, addVisitDto.Analyses).IsFailed)
            return Task.FromResult(Result.Ok(RegisterVisitStatus.AnalysisNotFound));

        UnitOfWork.Visits.Add(visit);
        // The new visit's id and HIS code reach the caller through the DTO, which is set only on
        // success.
        addVisitDto.VisitId = visit.Id;
        addVisitDto.VisitHISCode = visit.HISCode;
        return Task.FromResult(Result.Ok(RegisterVisitStatus.Ok));
    }

    public Task<Result> AddVisitAnalysesAsync(long visitId, int pricePlanId, List<AnalysisWithCountDTO> analyses) =>
        Task.FromResult(FindVisit(visitId) == null
            ? Result.Fail(Localizer["Visit:VisitNotFound", visitId])
            : AddAnalyses(visitId, pricePlanId, analyses));

    /// <summary>
    /// Only active rows count, so cancelled and suspended analyses give no sample id; an unknown
    /// visit gives an empty list.
    /// </summary>
    public Task<List<string>> GetSampleIdAsync(long visitId, CancellationToken cancellationToken = default) =>
        Task.FromResult(UnitOfWork.VisitAnalyses
            .Where(a => a.VisitId == visitId && a.Status == VisitAnalysisStatus.Active)
            .Select(a => a.SampleId)
            .ToList());

    public Task<RegisterVisitStatus> CancelVisitAnalysisAsync(CancelVisitAnalysisDTO cancelVisitAnalysisDto)
    {
        if (FindVisit(cancelVisitAnalysisDto.VisitId) == null)
            return Task.FromResult(RegisterVisitStatus.VisitNotFound);

        var rows = UnitOfWork.VisitAnalyses
            .Where(a => a.VisitId == cancelVisitAnalysisDto.VisitId && cancelVisitAnalysisDto.AnalysisIds.Contains(a.AnalysisId))
            .ToList();
        // Every requested id must be on the visit, or nothing is cancelled; rows are cancelled
        // whatever their current status, and duplicate ids do no harm.
        if (cancelVisitAnalysisDto.AnalysisIds.Any(id => rows.All(a => a.AnalysisId != id)))
            return Task.FromResult(RegisterVisitStatus.AnalysisNotFound);

        SetStatus(rows, VisitAnalysisStatus.Cancelled);
        return Task.FromResult(RegisterVisitStatus.Ok);
    }

    /// <summary>Suspends the visit's analyses with the given codes; false, changing nothing, when the visit or a code is not on it.</summary>
    public Task<bool> SuspendVisitAsync(long visitId, List<string> analysisCodes, CancellationToken cancellationToken = default)
    {
        if (FindVisit(visitId) == null)
            return Task.FromResult(false);

        // Cancelled rows are left out, so a code whose only rows are cancelled counts as not on
        // the visit; the join pairs each row with its analysis code.
        var rows = UnitOfWork.VisitAnalyses
            .Where(a => a.VisitId == visitId && a.Status != VisitAnalysisStatus.Cancelled)
            .Join(UnitOfWork.Analyses.Where(x => analysisCodes.Contains(x.Code)), a => a.AnalysisId, x => x.Id, (a, x) => (Row: a, x.Code))
            .ToList();
        // Example: for codes [A, B] with only A active on the visit, B is unmatched, so the method
        // returns false and A stays unchanged. An empty code list suspends nothing and returns
        // true.
        if (analysisCodes.Any(code => rows.All(r => r.Code != code)))
            return Task.FromResult(false);

        SetStatus(rows.Select(r => r.Row), VisitAnalysisStatus.Suspended);
        return Task.FromResult(true);
    }

    public Task<ResultVisitTimeLogDTO?> GetResultVisitTimeLogAsync(long visitId, CancellationToken cancellationToken = default)
    {
        var visit = FindVisit(visitId);
        // Null rather than a failure means the visit does not exist.
        return Task.FromResult(visit == null
            ? null
            : new ResultVisitTimeLogDTO { VisitId = visit.Id, RegisteredAt = visit.RegisteredAt, PaidAt = visit.PaidAt });
    }

    public Task<bool> CheckServiceValidityAsync(int analysisId, int pricePlanId, CancellationToken cancellationToken = default) =>
        Task.FromResult(UnitOfWork.AnalysisPricePlans.Any(p => p.AnalysisId == analysisId && p.PricePlanId == pricePlanId));

    public Task<Result> CollectMoneyAsync(CollectMoneyDTO collectMoneyDto)
    {
        var visit = FindVisit(collectMoneyDto.VisitId);
        if (visit == null)
            return Task.FromResult(Result.Fail(Localizer["Visit:VisitNotFound", collectMoneyDto.VisitId]));

        // Payments add up on the visit, while PaidAt holds the local time of the latest payment.
        visit.PaidAmount += collectMoneyDto.Amount;
        visit.PaidAt = DateTime.Now;
        return Task.FromResult(Result.Ok());
    }

    /// <summary>The report rows of the visit's chosen analyses, or of all of them when none is chosen.</summary>
    public Task<Result<List<VisitAnalysisReportDataDTO>>> GetVisitAnalysisReportDataAsync(long visitId, List<int> analysisIds)
    {
        var visit = FindVisit(visitId);
        if (visit == null)
            return Task.FromResult(Result.Fail<List<VisitAnalysisReportDataDTO>>(Localizer["Visit:VisitNotFound", visitId]));

        // A missing patient gives an empty name instead of failing the report.
        var patientName = UnitOfWork.Patients.FirstOrDefault(p => p.Id == visit.PatientId)?.Name ?? string.Empty;
        // Rows of every status are included, and the inner join drops any row whose analysis is no
        // longer in the LIS.
        var rows = UnitOfWork.VisitAnalyses
            .Where(a => a.VisitId == visitId && (analysisIds.Count == 0 || analysisIds.Contains(a.AnalysisId)))
            .Join(UnitOfWork.Analyses, a => a.AnalysisId, x => x.Id, (a, x) => new VisitAnalysisReportDataDTO
            {
                VisitId = visit.Id,
                VisitHISCode = visit.HISCode,
                PatientName = patientName,
                AnalysisCode = x.Code,
                AnalysisName = x.Name,
                SampleId = a.SampleId,
                Status = a.Status,
                Result = a.Result,
                Unit = a.Unit
            })
            .ToList();
        return Task.FromResult(Result.Ok(rows));
    }

    private Visit? FindVisit(long visitId) => UnitOfWork.Visits.FirstOrDefault(v => v.Id == visitId);

    /// <summary>
    /// Adds the analyses to the visit, each priced at its patient price under the plan (0 when the plan
    /// does not price it) and given its own sample id; adds nothing when one is not a LIS analysis.
    /// </summary>
    private Result AddAnalyses(long visitId, int pricePlanId, List<AnalysisWithCountDTO> analyses)
    {
        // The whole list is checked first, so a single unknown analysis leaves the visit without
        // any new rows; the failure names the first unknown id.
        var missing = analyses.FirstOrDefault(a => UnitOfWork.Analyses.All(x => x.Id != a.AnalysisId));
        if (missing != null)
            return Result.Fail(Localizer["Service:AnalysisNotFound", missing.AnalysisId]);

        // Each row gets its own sample id, S plus a NewId value padded to six digits, such as
        // S000042; an empty list adds nothing and still succeeds.
        UnitOfWork.VisitAnalyses.AddRange(analyses.Select(a => new VisitAnalysis
        {
            VisitId = visitId,
            AnalysisId = a.AnalysisId,
            PricePlanId = pricePlanId,
            Price = UnitOfWork.AnalysisPricePlans.FirstOrDefault(p => p.PricePlanId == pricePlanId && p.AnalysisId == a.AnalysisId)?.PatientPrice ?? 0,
            Count = a.Count,
            SampleId = $"S{UnitOfWork.NewId<VisitAnalysis>():D6}",
            Status = VisitAnalysisStatus.Active
        }).ToList());
        return Result.Ok();
    }

    private static void SetStatus(IEnumerable<VisitAnalysis> rows, VisitAnalysisStatus status)
    {
        foreach (var row in rows)
        {
            row.Status = status;
            row.StatusChangedAt = DateTime.Now;
        }
    }
}

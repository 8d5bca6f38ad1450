/*
 * Writes LIS price plans and their per-analysis price rows, and reads a plan's analyses and the
 * default plan. Create and update share Fill, so both set the same four fields from the external
 * coverage plan, the LIS insurer id and the branch id text. An update overwrites all four, the
 * branch list included. Price rows are keyed by the pair of plan and analysis.
 */
using CureMedLISv2.Data.Entities;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs.CoveragePlanMapping;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

public class LISCoveragePlanAdapter : LISAdapterBase, ILISCoveragePlanAdapter, ITransientDependency
{
    public LISCoveragePlanAdapter(IUnitOfWork unitOfWork, IStringLocalizer<AntiCorruptionResource> localizer) : base(unitOfWork, localizer)
    {
    }

    public Task<Result<int>> CreatePricePlanAsync(ExternalCoveragePlanDto externalDto, int lisInsuranceCompanyId, string hospitalBranchIds, CancellationToken cancellationToken = default)
    {
        var plan = new PricePlan { Id = UnitOfWork.NewId<PricePlan>() };
        Fill(plan, externalDto, lisInsuranceCompanyId, hospitalBranchIds);
        UnitOfWork.PricePlans.Add(plan);
        return Task.FromResult(Result.Ok(plan.Id));
    }

    public Task<Result> UpdatePricePlanAsync(ExternalCoveragePlanDto externalDto, int lisPricePlanId, int lisInsuranceCompanyId, string hospitalBranchIds, CancellationToken cancellationToken = default)
    {
        // An unknown plan id fails with a localized message instead of creating a plan.
        var plan = UnitOfWork.PricePlans.FirstOrDefault(p => p.Id == lisPricePlanId);
        if (plan == null)
            return Task.FromResult(Result.Fail(Localizer["CoveragePlan:PricePlanNotFound", lisPricePlanId]));

        Fill(plan, externalDto, lisInsuranceCompanyId, hospitalBranchIds);
        return Task.FromResult(Result.Ok());
    }

    public Task<Result<AnalysisPricePlanUpsertOutcome>> UpsertAnalysisPricePlanAsync(int pricePlanId, int analysisId, decimal patientPrice, decimal coveragePrice, CancellationToken cancellationToken = default)
    {
        // A row is found by its plan and analysis pair; when there is none, a new row is added
        // before the prices are set, so both paths end with the given prices.
        var row = UnitOfWork.AnalysisPricePlans.FirstOrDefault(r => r.PricePlanId == pricePlanId && r.AnalysisId == analysisId);
        var outcome = AnalysisPricePlanUpsertOutcome.Updated;
        if (row == null)
        {
            row = new AnalysisPricePlan { PricePlanId = pricePlanId, AnalysisId = analysisId };
            UnitOfWork.AnalysisPricePlans.Add(row);
            outcome = AnalysisPricePlanUpsertOutcome.Added;
        }

        row.PatientPrice = patientPrice;
        row.CoveragePrice = coveragePrice;
        return Task.FromResult(Result.Ok(outcome));
    }

    public Task<Result<bool>> DeleteAnalysisPricePlanAsync(int pricePlanId, int analysisId, CancellationToken cancellationToken = default)
    {
        // RemoveAll drops every row for the pair; removed is false when there was none, and the
        // call still succeeds.
        var removed = UnitOfWork.AnalysisPricePlans.RemoveAll(r => r.PricePlanId == pricePlanId && r.AnalysisId == analysisId) > 0;
        return Task.FromResult(Result.Ok(removed));
    }

    /// <summary>
    /// An unknown plan gives an empty list rather than a failure.
    /// </summary>
    public Task<Result<List<int>>> GetAnalysisIdsForPricePlanAsync(int pricePlanId, CancellationToken cancellationToken = default) =>
        Task.FromResult(Result.Ok(UnitOfWork.AnalysisPricePlans.Where(r => r.PricePlanId == pricePlanId).Select(r => r.AnalysisId).ToList()));

    public Task<Result<int>> GetDefaultPricePlanIdAsync(CancellationToken cancellationToken = default)
    {
        // When several plans are flagged as default, the first one found is returned.
        var plan = UnitOfWork.PricePlans.FirstOrDefault(p => p.IsDefault);
        return Task.FromResult(plan == null
            ? Result.Fail<int>(Localizer["CoveragePlan:DefaultPricePlanNotFound"])
            : Result.Ok(plan.Id));
    }

    private static void Fill(PricePlan plan, ExternalCoveragePlanDto externalDto, int lisInsuranceCompanyId, string hospitalBranchIds)
    {
        plan.Name = externalDto.Name;
        // The LIS plan code is the external coverage plan code.
        plan.Code = externalDto.ExternalCoveragePlanCode;
        plan.InsuranceCompanyId = lisInsuranceCompanyId;
        plan.HospitalBranchIds = hospitalBranchIds;
    }
}

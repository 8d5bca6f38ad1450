/*
 * Adds, updates and removes LIS analyses, keyed by the LIS analysis id; each analysis can list
 * child analysis ids.
 */
using CureMedLISv2.Common.CommonViewModels;
using CureMedLISv2.Data.Entities;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

public class LISServiceAdabter : LISAdapterBase, ILISServiceAdabter, ITransientDependency
{
    public LISServiceAdabter(IUnitOfWork unitOfWork, IStringLocalizer<AntiCorruptionResource> localizer) : base(unitOfWork, localizer)
    {
    }

    public Task<Result<int>> AddAnalysisAsync(AnalysisDTO analysisDto)
    {
        // ChildAnalysisIds is copied into a new list, so later changes to the DTO's collection do
        // not reach the entity.
        var analysis = new Analysis
        {
            Id = UnitOfWork.NewId<Analysis>(),
            Name = analysisDto.Name,
            Code = analysisDto.Code,
            ChildAnalysisIds = analysisDto.ChildAnalysisIds.ToList()
        };
        UnitOfWork.Analyses.Add(analysis);
        return Task.FromResult(Result.Ok(analysis.Id));
    }

    public Task<Result> UpdateAnalysisAsync(AnalysisDTO analysisDto)
    {
        // An unknown id fails with a localized message; otherwise the name, the code and the child
        // list are all replaced.
        var analysis = UnitOfWork.Analyses.FirstOrDefault(a => a.Id == analysisDto.AnalysisId);
        if (analysis == null)
            return Task.FromResult(Result.Fail(Localizer["Service:AnalysisNotFound", analysisDto.AnalysisId]));

        analysis.Name = analysisDto.Name;
        analysis.Code = analysisDto.Code;
        analysis.ChildAnalysisIds = analysisDto.ChildAnalysisIds.ToList();
        return Task.FromResult(Result.Ok());
    }

    /// <summary>Removes the analyses and their price plan rows.</summary>
    public Task<Result> DeletedAnalysisAsync(List<int> analysisIds)
    {
        // Price rows are removed first, then the analyses; ids that match nothing are skipped, and
        // the call always succeeds.
        UnitOfWork.AnalysisPricePlans.RemoveAll(r => analysisIds.Contains(r.AnalysisId));
        UnitOfWork.Analyses.RemoveAll(a => analysisIds.Contains(a.Id));
        return Task.FromResult(Result.Ok());
    }
}

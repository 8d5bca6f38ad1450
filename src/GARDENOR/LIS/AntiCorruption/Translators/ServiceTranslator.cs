/*
 * Builds a LIS analysis DTO from an external service's name and code, plus the LIS analysis ids of
 * its already-mapped children, kept in the order of the children list. Add takes the code from
 * ServiceHisCode and update takes it from ServiceCode. Both always succeed and run synchronously.
 */
using CureMedLISv2.Common.CommonViewModels;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Translators;

/// <summary>External service + its mapped children → LIS analysis (children by their LIS analysis ids).</summary>
public class ServiceTranslator : IServiceTranslator, ITransientDependency
{
    public Task<Result<AnalysisDTO>> TranslateAddAnalysesAsync(AddExternalServiceDto input, List<ExternalServiceMappingEntity> children) =>
        Task.FromResult(Result.Ok(Translate(input.ServiceName, input.ServiceHisCode, children)));

    public Task<Result<AnalysisDTO>> TranslateUpdateAnalysesAsync(UpdateExternalServiceDto input, List<ExternalServiceMappingEntity> children) =>
        Task.FromResult(Result.Ok(Translate(input.ServiceName, input.ServiceCode, children)));

    /// <summary>
    /// An empty children list gives an empty ChildAnalysisIds list. A child listed twice
    /// contributes its id twice.
    /// </summary>
    private static AnalysisDTO Translate(string name, string code, List<ExternalServiceMappingEntity> children) =>
        new() { Name = name, Code = code, ChildAnalysisIds = children.Select(c => c.LisAnalysisId).ToList() };
}

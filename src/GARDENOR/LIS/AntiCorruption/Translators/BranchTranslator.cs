/*
 * Turns an external branch into a LIS hospital branch DTO by copying its name and using its
 * external branch code as the LIS code. Create and edit share this one mapping. Both always
 * succeed, complete synchronously and ignore the cancellation token.
 */
using ElmeRenLISv2.Common.DTO;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Translators;

public class BranchTranslator : IBranchTranslator, ITransientDependency
{
    public Task<Result<HospitalBranchDTO>> TranslateForCreateBranchAsync(ExternalBranchDto input, CancellationToken cancellationToken = default) =>
        Task.FromResult(Result.Ok(Translate(input)));

    public Task<Result<HospitalBranchDTO>> TranslateForEditBranchAsync(ExternalBranchDto input, CancellationToken cancellationToken = default) =>
        Task.FromResult(Result.Ok(Translate(input)));

    private static HospitalBranchDTO Translate(ExternalBranchDto input) =>
        new() { Name = input.Name, Code = input.ExternalBranchCode };
}

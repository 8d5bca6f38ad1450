/*
 * Maps external doctors to LIS doctor DTOs, and LIS doctor registration statuses back to results.
 * Create copies the name and the external doctor code. Edit reuses create, so the DTO it returns
 * carries no DoctorId of its own.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs.AclDoctor;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Translators;

public class DoctorTranslator : IDoctorTranslator, ITransientDependency
{
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public DoctorTranslator(IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// Edit passes an UpdateExternalDoctorDto here, so that type must be assignable to
    /// CreateExternalDoctorDto.
    /// </summary>
    public Task<Result<DoctorDTO>> TranslateForCreateDoctorAsync(CreateExternalDoctorDto input, CancellationToken cancellationToken = default) =>
        Task.FromResult(Result.Ok(new DoctorDTO { Name = input.Name, Code = input.ExternalDoctorCode }));

    /// <summary>The caller sets DoctorId from the doctor's mapping.</summary>
    public Task<Result<DoctorDTO>> TranslateForEditDoctorAsync(UpdateExternalDoctorDto input, CancellationToken cancellationToken = default) =>
        TranslateForCreateDoctorAsync(input, cancellationToken);

    /// <summary>
    /// Only Created and Updated count as success. Any other status becomes a localized not-found
    /// error built from the DTO's DoctorId, so that id should be set before this call.
    /// </summary>
    public Result TranslateResult(RegisterDoctorStatus status, DoctorDTO doctorDto) =>
        status is RegisterDoctorStatus.Created or RegisterDoctorStatus.Updated
            ? Result.Ok()
            : Result.Fail(_localizer["Doctor:DoctorNotFound", doctorDto.DoctorId]);
}

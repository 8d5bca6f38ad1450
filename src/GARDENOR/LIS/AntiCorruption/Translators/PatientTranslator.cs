/*
 * Translates external patients into LIS patient DTOs. The patient mapping manager tells whether an
 * external patient is already linked, and the unit of work's Patients set is the fallback for
 * updates. A create checks the mapping by external id first. A hit short-circuits with the known
 * LIS id and HIS code; a miss yields a DTO with PatientId 0 for the LIS call. After that call, the
 * result methods copy the patient's id and HIS code into the outgoing result.
 */
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Translators;

/// <summary>A LIS patient's HIS code is the external patient code.</summary>
public class PatientTranslator : IPatientTranslator, ITransientDependency
{
    private readonly IPatientMappingManager _patientMappingManager;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public PatientTranslator(IPatientMappingManager patientMappingManager, IUnitOfWork unitOfWork, IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _patientMappingManager = patientMappingManager;
        _unitOfWork = unitOfWork;
        _localizer = localizer;
    }

    public async Task<Result<(CreatePatientResultDto Result, PatientDTO? Patient)>> TranslatePatientAsync(ExternalPatientDto externalDto, CancellationToken cancellationToken = default)
    {
        var mapping = await _patientMappingManager.GetByExternalPatientIdAsync(externalDto.ExternalPatientId, cancellationToken);
        if (mapping.IsSuccess)
        {
            var existing = new CreatePatientResultDto { Success = true, LisPatientId = mapping.Value.LisPatientId, LisPatientHISCode = mapping.Value.LisPatientHisCode };
            // A null patient tells the caller that no LIS create is needed and that this result is
            // already complete.
            return Result.Ok<(CreatePatientResultDto, PatientDTO?)>((existing, null));
        }

        // PatientId 0 is used because no LIS patient is linked yet. TranslatePatientResultAsync
        // fills the empty result afterwards.
        return Result.Ok<(CreatePatientResultDto, PatientDTO?)>((new CreatePatientResultDto(), ToPatientDto(externalDto, 0)));
    }

    /// <summary>Finds the LIS patient through the mapping, else by its HIS code.</summary>
    public async Task<Result<PatientDTO>> TranslateUpdatePatientAsync(ExternalPatientDto externalDto, CancellationToken cancellationToken = default)
    {
        var mapping = await _patientMappingManager.GetByExternalPatientIdAsync(externalDto.ExternalPatientId, cancellationToken);
        // Any mapping failure falls back to matching a LIS patient whose HISCode equals the
        // external patient code. When both lookups miss, patientId is null.
        var patientId = mapping.IsSuccess
            ? mapping.Value.LisPatientId
            : _unitOfWork.Patients.FirstOrDefault(p => p.HISCode == externalDto.ExternalPatientCode)?.Id;

        // The patient is resolved by mapping or by HIS code, and the returned DTO carries that LIS
        // id together with the external name and code.
        return patientId is null
            ? Result.Fail<PatientDTO>(_localizer["Patient:PatientNotFound", externalDto.ExternalPatientCode])
            : Result.Ok(ToPatientDto(externalDto, patientId.Value));
    }

    public Task<Result<CreatePatientResultDto>> TranslatePatientResultAsync(CreatePatientResultDto resultDto, PatientDTO patientDto, CancellationToken cancellationToken = default)
    {
        resultDto.LisPatientId = patientDto.PatientId;
        // A null HIS code becomes an empty string, so the result never carries null here.
        resultDto.LisPatientHISCode = patientDto.HISCode ?? string.Empty;
        return Task.FromResult(Result.Ok(resultDto));
    }

    public Task<Result<UpdatePatientResultDto>> TranslateUpdatePatientResultAsync(UpdatePatientResultDto resultDto, PatientDTO patientDto, CancellationToken cancellationToken = default)
    {
        resultDto.PatientId = patientDto.PatientId;
        // Same null-to-empty rule as the create result, applied to the update result's own fields.
        resultDto.HISCode = patientDto.HISCode ?? string.Empty;
        return Task.FromResult(Result.Ok(resultDto));
    }

    private static PatientDTO ToPatientDto(ExternalPatientDto externalDto, int patientId) =>
        new() { PatientId = patientId, Name = externalDto.Name, HISCode = externalDto.ExternalPatientCode };
}

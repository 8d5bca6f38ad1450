/*
 * Bridges an external patient source and the LIS, so that callers receive FluentResults failures
 * wrapped by ToResultDto instead of exceptions. Each public method first sets up a system user
 * context through the LIS adapter, then calls the translator, the adapter and the mapping manager
 * in a fixed order. Create and update translate the external DTO into an LIS DTO, write it to the
 * LIS, and record the link between the external id and the LIS patient id. They then translate the
 * LIS outcome back into the external result shape. Any exception is logged and returned as a
 * failed result that carries only its message.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Adapters;
using GARDENOR.LIS.AntiCorruption.Args.PatientMapping;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using GARDENOR.LIS.AntiCorruption.Translators;
using gardenor.lims;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Guids;

namespace GARDENOR.LIS.AntiCorruption.Services;

public class AntiCorruptionPatientService : Volo.Abp.Application.Services.ApplicationService, IAntiCorruptionPatientService
{
    private readonly ILogger<AntiCorruptionPatientService> _logger;
    private readonly IPatientTranslator _patientTranslator;
    private readonly ILISPatientAdapter _lisPatientAdapter;
    private readonly IPatientMappingManager _patientMappingManager;
    /// <summary>
    /// Supplies the Id of each new mapping record, because CreatePatientMappingArgs receives its
    /// key here rather than from the manager.
    /// </summary>
    private readonly IGuidGenerator _guidGenerator;
    /// <summary>
    /// Used only for the success message on updates; the create path builds no message.
    /// </summary>
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public AntiCorruptionPatientService(
        ILogger<AntiCorruptionPatientService> logger,
        IPatientTranslator patientTranslator,
        ILISPatientAdapter lisPatientAdapter,
        IPatientMappingManager patientMappingManager,
        IGuidGenerator guidGenerator,
        IStringLocalizer<AntiCorruptionResource> localizer) {
        _logger = logger;
        _patientTranslator = patientTranslator;
        _lisPatientAdapter = lisPatientAdapter;
        _patientMappingManager = patientMappingManager;
        _guidGenerator = guidGenerator;
        _localizer = localizer;
    }

    /// <summary>
    /// Stops at the first failed step and returns that step's errors unchanged. Because nothing is
    /// rolled back, a failure after the LIS write (translation back) still leaves the LIS patient
    /// and its mapping in place.
    /// </summary>
    public async Task<ResultDto<CreatePatientResultDto>> CreatePatientAsync(
        ExternalPatientDto externalDto,
        CancellationToken cancellationToken = default) {
        // The context setup sits inside the try, so an exception from it is also turned into a
        // failed result instead of escaping.
        try {
            // Set up system user context for background operations
            await _lisPatientAdapter.SetupSystemUserContextAsync();

            _logger.LogInformation("ACL Service: Creating patient for ExternalPatientId {ExternalPatientId}, code {PatientCode}",
                externalDto.ExternalPatientId, externalDto.ExternalPatientCode);

            // Step 1: Translate external DTO to LIS DTO and get LIS DTO for result translation
            var translateResult = await _patientTranslator.TranslatePatientAsync(externalDto, cancellationToken);
            if (translateResult.IsFailed) {
                return Result.Fail<CreatePatientResultDto>(translateResult.Errors)
                    .ToResultDto();
            }

            // The translator returns a pair: a result DTO and an LIS DTO. A successful result with
            // a null LIS DTO means the patient already exists, and that result goes back to the
            // caller as is, with no LIS write and no new mapping.
            var (resultDto, patientDto) = translateResult.Value;

            // Step 2: Handle existing patients
            if (resultDto.Success && patientDto == null) {
                _logger.LogInformation("ACL Service: Patient already exists for ExternalPatientId {ExternalPatientId}, LisPatientId {LisPatientId}",
                    externalDto.ExternalPatientId, resultDto.LisPatientId);

                // Return the existing patient result directly
                return Result.Ok(resultDto).ToResultDto();
            }

            // Step 3: Create patient in LIS service (only for new patients)
            var createResult = await _lisPatientAdapter.CreatePatientAsync(patientDto!, cancellationToken);
            // Reached only when patientDto is non-null, which is why the null-forgiving operator
            // on the create call and on the HISCode read below holds.
            if (createResult.IsFailed) {
                return Result.Fail<CreatePatientResultDto>(createResult.Errors)
                    .ToResultDto();
            }

            // This LIS id feeds both the mapping record and the result, so both describe the same
            // patient.
            var patientId = createResult.Value;

            // Step 4: Create patient mapping
            var createMappingArgs = new CreatePatientMappingArgs {
                Id = _guidGenerator.Create(),
                ExternalPatientId = externalDto.ExternalPatientId,
                ExternalPatientCode = externalDto.ExternalPatientCode,
                LisPatientId = patientId,
                LisPatientHisCode = patientDto!.HISCode ?? string.Empty
            };

            // A mapping failure here is only logged at error level and the method still goes on to
            // return success. A later lookup by external id will then find no mapping for this
            // patient.
            var mappingResult = await _patientMappingManager.CreateAsync(createMappingArgs, cancellationToken);
            if (mappingResult.IsFailed) {
                _logger.LogError("ACL Service: Patient created but mapping failed for ExternalPatientId {ExternalPatientId}, errors: {Errors}",
                    externalDto.ExternalPatientId, string.Join(", ", mappingResult.Errors.Select(e => e.Message)));
            }

            // Step 5: Translate LIS result back to external format
            var createResultDto = new CreatePatientResultDto {
                Success = true,
                LisPatientId = patientId,
                LisPatientHISCode = patientDto.HISCode ?? string.Empty
            };

            // The translator gets both the raw LIS result and the LIS DTO, so it can fill external
            // fields from either one. A missing HISCode has already been turned into an empty
            // string.
            var resultTranslation = await _patientTranslator.TranslatePatientResultAsync(createResultDto, patientDto, cancellationToken);
            if (resultTranslation.IsFailed) {
                return Result.Fail<CreatePatientResultDto>(resultTranslation.Errors)
                    .ToResultDto();
            }

            _logger.LogInformation("ACL Service: Patient creation completed for ExternalPatientId {ExternalPatientId}, LisPatientId {LisPatientId}",
                externalDto.ExternalPatientId, patientId);

            return Result.Ok(resultTranslation.Value).ToResultDto();
        }
        catch (Exception ex) {
            // Because the catch takes every Exception, a cancellation through the token also ends
            // here as a failed result rather than a thrown OperationCanceledException. The stack
            // trace goes to the log only; callers see just ex.Message.
            _logger.LogError(ex, "ACL Service: Error creating patient for ExternalPatientId {ExternalPatientId}", externalDto.ExternalPatientId);
            return Result.Fail<CreatePatientResultDto>(ex.Message)
                .ToResultDto();
        }
    }

    /// <summary>
    /// Writes the update to the LIS first and only then reconciles the mapping, so a mapping
    /// failure does not undo the LIS update. Unlike create, there is no already-exists shortcut;
    /// the update translator returns a single LIS DTO.
    /// </summary>
    public async Task<ResultDto<UpdatePatientResultDto>> UpdatePatientAsync(
        ExternalPatientDto externalDto,
        CancellationToken cancellationToken = default) {
        try {
            // Set up system user context for background operations
            await _lisPatientAdapter.SetupSystemUserContextAsync();

            _logger.LogInformation("ACL Service: Updating patient for ExternalPatientId {ExternalPatientId}", externalDto.ExternalPatientId);

            // Step 1: Translate external DTO to LIS DTO using update-specific method
            var translateResult = await _patientTranslator.TranslateUpdatePatientAsync(externalDto, cancellationToken);
            if (translateResult.IsFailed) {
                return Result.Fail<UpdatePatientResultDto>(translateResult.Errors)
                    .ToResultDto();
            }

            var patientDto = translateResult.Value;

            // Step 2: Update patient in LIS service
            var updateResult = await _lisPatientAdapter.UpdatePatientAsync(patientDto, cancellationToken);
            if (updateResult.IsFailed) {
                return Result.Fail<UpdatePatientResultDto>(updateResult.Errors)
                    .ToResultDto();
            }

            // The id returned by the adapter, not one read from the mapping, becomes the mapping's
            // LisPatientId. An existing mapping that pointed elsewhere is therefore overwritten.
            var patientId = updateResult.Value;

            // Step 3: Find existing patient mapping and update it
            var existingMappingResult = await _patientMappingManager.GetByExternalPatientIdAsync(externalDto.ExternalPatientId, cancellationToken);
            // Any failed lookup is treated as a missing mapping, whatever its error, so the
            // mapping is created here as an upsert.
            if (existingMappingResult.IsFailed) {
                _logger.LogInformation("ACL Service: Creating new patient mapping for ExternalPatientId {ExternalPatientId}", externalDto.ExternalPatientId);

                // If mapping doesn't exist, create it
                var createMappingArgs = new CreatePatientMappingArgs {
                    Id = _guidGenerator.Create(),
                    ExternalPatientId = externalDto.ExternalPatientId,
                    ExternalPatientCode = externalDto.ExternalPatientCode,
                    LisPatientId = patientId,
                    LisPatientHisCode = patientDto.HISCode ?? string.Empty
                };

                var createMappingResult = await _patientMappingManager.CreateAsync(createMappingArgs, cancellationToken);
                if (createMappingResult.IsFailed) {
                    _logger.LogWarning("ACL Service: Patient updated but mapping creation failed for ExternalPatientId {ExternalPatientId}, errors: {Errors}",
                        externalDto.ExternalPatientId, string.Join(", ", createMappingResult.Errors.Select(e => e.Message)));
                    // Unlike the create path, a failed mapping creation fails the whole update
                    // call, even though the LIS record has already changed.
                    return Result.Fail<UpdatePatientResultDto>(createMappingResult.Errors)
                        .ToResultDto();
                }
            }
            else {
                // Update existing mapping with new patient information
                var updateMappingArgs = new UpdatePatientMappingArgs {
                    ExternalPatientCode = externalDto.ExternalPatientCode,
                    LisPatientId = patientId,
                    LisPatientHisCode = patientDto.HISCode ?? string.Empty
                };

                // This call gets no cancellation token. A failed mapping update only logs a
                // warning and the method still reports success.
                var updateMappingResult = await _patientMappingManager.UpdateAsync(existingMappingResult.Value.Id, updateMappingArgs);
                if (updateMappingResult.IsFailed) {
                    _logger.LogWarning("ACL Service: Patient updated but mapping update failed for ExternalPatientId {ExternalPatientId}, errors: {Errors}",
                        externalDto.ExternalPatientId, string.Join(", ", updateMappingResult.Errors.Select(e => e.Message)));
                }
            }

            // Step 4: Create result DTO and translate back to external format
            var resultDto = new UpdatePatientResultDto {
                Success = true,
                PatientId = patientId,
                HISCode = patientDto.HISCode ?? string.Empty,
                Message = _localizer["Patient:PatientUpdatedSuccessfully"]
            };

            // A failure here discards the success result, although the LIS update and the mapping
            // change have already been stored.
            var resultTranslation = await _patientTranslator.TranslateUpdatePatientResultAsync(resultDto, patientDto, cancellationToken);
            if (resultTranslation.IsFailed) {
                return Result.Fail<UpdatePatientResultDto>(resultTranslation.Errors)
                    .ToResultDto();
            }

            _logger.LogInformation("ACL Service: Patient update completed for ExternalPatientId {ExternalPatientId}, LisPatientId {LisPatientId}",
                externalDto.ExternalPatientId, patientId);

            return Result.Ok(resultTranslation.Value).ToResultDto();
        }
        catch (Exception ex) {
            _logger.LogError(ex, "ACL Service: Error updating patient for ExternalPatientId {ExternalPatientId}", externalDto.ExternalPatientId);
            return Result.Fail<UpdatePatientResultDto>(ex.Message)
                .ToResultDto();
        }
    }

    /// <summary>
    /// Passes the adapter's id list through unchanged. The count in the log comes from that same
    /// list, so an empty list is still a success, logged with a count of zero.
    /// </summary>
    public async Task<ResultDto<List<int>>> GetAllGlabPatientIdsAsync(CancellationToken cancellationToken = default) {
        try {
            // Set up system user context for background operations
            await _lisPatientAdapter.SetupSystemUserContextAsync();

            var patientIds = await _lisPatientAdapter.GetAllPatientIdsAsync(cancellationToken);
            if (patientIds.IsFailed) {
                return Result.Fail<List<int>>(patientIds.Errors)
                    .ToResultDto();
            }

            _logger.LogInformation("ACL Service: Retrieved {Count} GLAB patient IDs", patientIds.Value.Count);

            return Result.Ok(patientIds.Value).ToResultDto();
        }
        catch (Exception ex) {
            _logger.LogError(ex, "ACL Service: Error getting GLAB patient IDs");
            return Result.Fail<List<int>>(ex.Message)
                .ToResultDto();
        }
    }

    /// <summary>
    /// Passes the patient id straight to the adapter with no checks of its own. Whether an unknown
    /// id fails or returns an empty code depends on the adapter.
    /// </summary>
    public async Task<ResultDto<string>> GetPatientHISCodeAsync(int patientId,
        CancellationToken cancellationToken = default) {
        try {
            // Set up system user context for background operations
            await _lisPatientAdapter.SetupSystemUserContextAsync();

            var hisCodeResult = await _lisPatientAdapter.GetPatientHISCodeAsync(patientId, cancellationToken);
            if (hisCodeResult.IsFailed) {
                return Result.Fail<string>(hisCodeResult.Errors)
                    .ToResultDto();
            }

            // Logs the HIS code value itself at information level, not just whether one was found.
            _logger.LogInformation("ACL Service: Retrieved HISCode '{HISCode}' for PatientId {PatientId}",
                hisCodeResult.Value, patientId);

            return Result.Ok(hisCodeResult.Value).ToResultDto();
        }
        catch (Exception ex) {
            // The patient id is logged as passed in, so a failure can be traced back to the
            // request that caused it.
            _logger.LogError(ex, "ACL Service: Error getting HISCode for PatientId {PatientId}", patientId);
            return Result.Fail<string>(ex.Message)
                .ToResultDto();
        }
    }
}

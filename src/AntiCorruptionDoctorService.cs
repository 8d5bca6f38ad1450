/*
 * Links doctors from an outside system to LIS doctors and keeps a mapping from each external
 * doctor Guid to its LIS doctor id. Create and update follow the same path. Each one sets up a
 * system user context, reads the mapping, translates the input DTO, calls the LIS doctor adapter
 * and turns the returned status into a ResultDto. Create stops when a mapping already exists, and
 * it writes a new mapping through the private helper only after the adapter reports Created.
 * Update needs an existing mapping and takes the LIS doctor id from it. Failed steps and caught
 * exceptions are returned as failed ResultDtos.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Adapters;
using GARDENOR.LIS.AntiCorruption.Args.DoctorMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.AclDoctor;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using GARDENOR.LIS.AntiCorruption.Translators;
using gardenor.lims;
using CureMedLISv2.Common;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Guids;
using Volo.Abp.MultiTenancy;

namespace GARDENOR.LIS.AntiCorruption.Services;

public class AntiCorruptionDoctorService : ApplicationService, IAntiCorruptionDoctorService
{
    /// <summary>
    /// All collaborators are injected once and only read afterwards, so the service holds no
    /// per-call state of its own.
    /// </summary>
    private readonly ILogger<AntiCorruptionDoctorService> _logger;
    private readonly IDoctorTranslator _doctorTranslator;
    private readonly ILISCoreAdapter _lisAdapter;
    private readonly ILISDoctorAdapter _lisDoctorAdapter;
    private readonly ICurrentTenant _currentTenant;
    private readonly IDoctorMappingManager _doctorMappingManager;
    private readonly IGuidGenerator _guidGenerator;
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public AntiCorruptionDoctorService(
        ILogger<AntiCorruptionDoctorService> logger,
        IDoctorTranslator doctorTranslator,
        ILISCoreAdapter lisAdapter,
        ILISDoctorAdapter lisDoctorAdapter,
        ICurrentTenant currentTenant,
        IDoctorMappingManager doctorMappingManager,
        IGuidGenerator guidGenerator,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _logger = logger;
        _doctorTranslator = doctorTranslator;
        _lisAdapter = lisAdapter;
        _lisDoctorAdapter = lisDoctorAdapter;
        _currentTenant = currentTenant;
        _doctorMappingManager = doctorMappingManager;
        _guidGenerator = guidGenerator;
        _localizer = localizer;
    }

    /// <summary>
    /// Returns a failed ResultDto for a duplicate, translation, adapter or mapping failure. On
    /// success the value comes from the translator's TranslateResult, not from the adapter
    /// directly.
    /// </summary>
    public async Task<ResultDto> CreateAsync(
        CreateExternalDoctorDto input,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The system user context is established before any lookup or adapter call, and even
            // before the cancellation check, so every later call runs under it.
            await _lisAdapter.SetupSystemUserContextAsync();

            // Cancellation is checked only here; afterwards the token is just passed along. The
            // OperationCanceledException this throws lands in the catch below and becomes a failed
            // ResultDto.
            cancellationToken.ThrowIfCancellationRequested();

            _logger.LogInformation(
                "ACL Service: Creating doctor for external doctor {ExternalDoctorId}, code {ExternalDoctorCode}, tenant {TenantName}",
                input.ExternalDoctorId,
                input.ExternalDoctorCode, _currentTenant.Name);


            // Check if doctor already mapped
            var existingMapping = await _doctorMappingManager.GetByExternalDoctorIdAsync(input.ExternalDoctorId, cancellationToken);
            // Any successful lookup counts as a duplicate. A failed lookup, whatever its reason,
            // is read as "not mapped yet", and creation goes on.
            if (existingMapping.IsSuccess)
            {
                return Result.Fail(_localizer["Doctor:DoctorAlreadyExists"]).ToResultDto();
            }
            _logger.LogInformation("ACL Service: IsMigrator is false, proceeding with normal flow (translator + adapter + mapping)");

            // 1. Translate
            var translateData = await _doctorTranslator.TranslateForCreateDoctorAsync(input, cancellationToken);
            if (translateData.IsFailed)
            {
                return Result.Fail(translateData.Errors).ToResultDto();
            }

            // 2. Adapter call
            var createResult = await _lisDoctorAdapter.CreateDoctorAsync(translateData.Value, cancellationToken);
            if (createResult.IsFailed)
            {
                return Result.Fail(createResult.Errors).ToResultDto();
            }

            // The adapter returns only a status and no id, so the same status decides both whether
            // a mapping is written and what result is produced.
            var status = createResult.Value;

            // 3. Create DoctorMapping if created successfully
            if (status == RegisterDoctorStatus.Created)
            {
                // The mapping's LIS id comes from the translated DTO's DoctorId, so the translator
                // must already have filled it in. Statuses other than Created skip this block but
                // still reach TranslateResult.
                var doctorDto = translateData.Value;
                var mappingResult = await CreateDoctorMappingAsync(
                    input.ExternalDoctorId,
                    input.ExternalDoctorCode,
                    doctorDto.DoctorId,
                    cancellationToken);

                if (mappingResult.IsFailed)
                {
                    // At this point the LIS doctor exists but has no mapping. The errors are
                    // flattened into one message, for example "Doctor created but mapping failed:
                    // A, B".
                    return Result.Fail("Doctor created but mapping failed: " + string.Join(", ", mappingResult.Errors.Select(e => e.Message))).ToResultDto();
                }
            }

            // TranslateResult receives the translated DTO rather than the raw input.
            var result = _doctorTranslator.TranslateResult(status, translateData.Value);

            _logger.LogInformation(
                "ACL Service: Doctor creation completed with status {Status}",
                status);

            return result.ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "ACL Service: Error creating doctor for external doctor {ExternalDoctorId}",
                input.ExternalDoctorId);

            // Only the exception message reaches the caller; the stack trace goes to the log
            // above.
            return Result.Fail(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Unlike create, this fails early when no mapping exists, and it passes the lookup's own
    /// errors back unchanged.
    /// </summary>
    public async Task<ResultDto> UpdateAsync(UpdateExternalDoctorDto input, CancellationToken cancellationToken = default)
    {
        try
        {
            await _lisAdapter.SetupSystemUserContextAsync();

            cancellationToken.ThrowIfCancellationRequested();

            _logger.LogInformation(
                "ACL Service: Updating doctor for Id {Id}, tenant {TenantName}",
                input.ExternalDoctorId,
                _currentTenant.Name);

            // 1. Get existing mapping
            var mappingResult = await _doctorMappingManager.GetByExternalDoctorIdAsync(input.ExternalDoctorId, cancellationToken);
            if (mappingResult.IsFailed)
            {
                return Result.Fail(mappingResult.Errors).ToResultDto();
            }

            // 2. Translate
            var translateData = await _doctorTranslator.TranslateForEditDoctorAsync(input, cancellationToken);
            if (translateData.IsFailed)
            {
                return Result.Fail(translateData.Errors).ToResultDto();
            }

            // Override DoctorId from mapping
            translateData.Value.DoctorId = mappingResult.Value.LisDoctorId;

            // 3. Adapter call
            var updateResult = await _lisDoctorAdapter.UpdateDoctorAsync(translateData.Value, cancellationToken);
            // The DTO sent to the adapter carries the LIS doctor id from the mapping, which
            // replaced whatever DoctorId the translator set. For example, a mapping with
            // LisDoctorId 42 makes the adapter update doctor 42.
            if (updateResult.IsFailed)
            {
                return Result.Fail(updateResult.Errors).ToResultDto();
            }

            var status = updateResult.Value;
            // Update never touches the mapping, so the external doctor code stored at creation
            // stays as it was.
            var result = _doctorTranslator.TranslateResult(status, translateData.Value);


            _logger.LogInformation(
                "ACL Service: Doctor update completed with status {Status}, ExternalDoctorId {ExternalDoctorId}",
                status,
                input.ExternalDoctorId);

            return result.ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "ACL Service: Error updating doctor for Id {Id}",
                input.ExternalDoctorId);

            return Result.Fail(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Catches its own exceptions and returns a Result, so CreateAsync can add its "created but
    /// mapping failed" prefix in both cases. A null externalDoctorCode is stored as given.
    /// </summary>
    private async Task<Result> CreateDoctorMappingAsync(Guid externalDoctorId, string? externalDoctorCode, int lisDoctorId, CancellationToken cancellationToken = default)
    {
        try
        {
            var createMappingArgs = new CreateDoctorMappingArgs
            {
                Id = _guidGenerator.Create(),
                ExternalDoctorId = externalDoctorId,
                ExternalDoctorCode = externalDoctorCode,
                LisDoctorId = lisDoctorId
            };

            var mappingResult = await _doctorMappingManager.CreateAsync(createMappingArgs, cancellationToken);
            if (mappingResult.IsFailed)
            {
                // Errors are logged here and also returned, so the caller's message repeats them.
                _logger.LogError(
                    "ACL Service: Failed to create DoctorMapping for ExternalDoctorId {ExternalDoctorId}, errors: {Errors}",
                    externalDoctorId,
                    string.Join(", ", mappingResult.Errors.Select(e => e.Message)));
                return Result.Fail(mappingResult.Errors);
            }

            _logger.LogInformation(
                "ACL Service: Created DoctorMapping for ExternalDoctorId {ExternalDoctorId}, LisDoctorId {LisDoctorId}",
                externalDoctorId,
                lisDoctorId);

            return Result.Ok();
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "ACL Service: Error creating DoctorMapping for ExternalDoctorId {ExternalDoctorId}",
                externalDoctorId);
            return Result.Fail(ex.Message);
        }
    }
}

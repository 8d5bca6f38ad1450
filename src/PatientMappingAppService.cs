/*
 * Exposes the mappings between external patients and LIS patients as an application service whose
 * methods return a ResultDto instead of throwing. Reads go through IPatientMappingManager, either
 * as a queryable that EF Core materializes or through its keyed lookups, and entities are turned
 * into DTOs by MapToDto. Creation first asks IAntiCorruptionPatientService for the LIS patient's
 * HIS code and then passes CreatePatientMappingArgs with a newly generated id to the manager. Each
 * public method catches any exception, logs it and returns a failed result holding only the
 * exception message.
 */
using FluentResults;

using gardenor.lims;

using GARDENOR.LIS.AntiCorruption.Args.PatientMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.PatientMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using Volo.Abp.Application.Services;
using Volo.Abp.Guids;

namespace GARDENOR.LIS.AntiCorruption.Services;

/// <summary>
/// Holds no state of its own beyond the injected dependencies, so every call works only through the
/// manager and the patient service.
/// </summary>
public class PatientMappingAppService : ApplicationService, IPatientMappingAppService
{
    private readonly ILogger<PatientMappingAppService> _logger;
    private readonly IPatientMappingManager _patientMappingManager;
    private readonly IAntiCorruptionPatientService _antiCorruptionPatientService;
    /// <summary>
    /// Used only by CreatePatientMappingAsync to give each new mapping its id before it reaches the
    /// manager.
    /// </summary>
    private readonly IGuidGenerator _guidGenerator;
    /// <summary>
    /// Supplies the fallback error text when a failed manager result carries no usable message.
    /// </summary>
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;
    public PatientMappingAppService(
        ILogger<PatientMappingAppService> logger,
        IPatientMappingManager patientMappingManager,
        IAntiCorruptionPatientService antiCorruptionPatientService,
        IGuidGenerator guidGenerator,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _logger = logger;
        _patientMappingManager = patientMappingManager;
        _antiCorruptionPatientService = antiCorruptionPatientService;
        _guidGenerator = guidGenerator;
        _localizer = localizer;
    }

    public async Task<ResultDto<List<Guid>>> GetMappedExternalPatientIdsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var queryable = await _patientMappingManager.GetQueryableAsync();
            // Projecting to ExternalPatientId and applying Distinct makes the database return each
            // id once, even when several mappings share it. An empty table gives an empty list,
            // which is still a success.
            var mappedIds = await queryable.Select(m => m.ExternalPatientId).Distinct().ToListAsync(cancellationToken);
            _logger.LogInformation("ACL Service: Retrieved {Count} mapped external patient IDs", mappedIds.Count);
            return Result.Ok(mappedIds).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error getting mapped external patient IDs");
            // The caller gets only the exception message, while the stack trace goes only to the
            // log written above.
            return Result.Fail<List<Guid>>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Succeeds only with the value true. Every failure path returns a failed result, so callers
    /// must check the result state rather than the boolean.
    /// </summary>
    public async Task<ResultDto<bool>> CreatePatientMappingAsync(CreatePatientMappingDto createPatientMappingDto, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("ACL Service: Creating PatientMapping for ExternalPatientId {ExternalPatientId}, LisPatientId {LisPatientId}", 
                createPatientMappingDto.ExternalPatientId, createPatientMappingDto.LisPatientId);

            // Get HIS code from LIS service
            var hisCodeResult = await _antiCorruptionPatientService.GetPatientHISCodeAsync(createPatientMappingDto.LisPatientId, cancellationToken);
            // A failed HIS code lookup ends the call before any id is generated or a mapping is
            // built, and its errors pass to the caller unchanged.
            if (hisCodeResult.IsFailed)
            {
                return Result.Fail<bool>(hisCodeResult.Errors).ToResultDto();
            }

            // The id and the HIS code come from this service, and the other three fields are
            // copied from the incoming DTO, so the stored HIS code always reflects the lookup made
            // just above.
            var createMappingArgs = new CreatePatientMappingArgs
            {
                Id = _guidGenerator.Create(),
                ExternalPatientId = createPatientMappingDto.ExternalPatientId,
                ExternalPatientCode = createPatientMappingDto.ExternalPatientCode,
                LisPatientId = createPatientMappingDto.LisPatientId,
                LisPatientHisCode = hisCodeResult.Value
            };
            var mappingResult = await _patientMappingManager.CreateAsync(createMappingArgs, cancellationToken);
            if (mappingResult.IsFailed)
            {
                // Every error message is joined for the log. For example, errors "A" and "B" are
                // logged as "A, B".
                _logger.LogError("ACL Service: PatientMapping creation failed for ExternalPatientId {ExternalPatientId}, errors: {Errors}", 
                    createPatientMappingDto.ExternalPatientId, 
                    string.Join(", ", mappingResult.Errors.Select(e => e.Message)));
                // Only the first error's message reaches the caller, so in the example above the
                // caller sees "A". If the error list is empty or the first message is null, the
                // localized fallback text is used instead.
                return Result.Fail<bool>(mappingResult.Errors.FirstOrDefault()?.Message ?? _localizer["PatientMapping:FailedToCreatePatientMapping"]).ToResultDto();
            }

            _logger.LogInformation("ACL Service: PatientMapping created successfully for ExternalPatientId {ExternalPatientId}, LisPatientId {LisPatientId}", 
                createPatientMappingDto.ExternalPatientId, createPatientMappingDto.LisPatientId);
                
            // Reached only when both the HIS code lookup and the manager's create call succeeded.
            return Result.Ok(true).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error creating PatientMapping for ExternalPatientId {ExternalPatientId}", createPatientMappingDto.ExternalPatientId);
            return Result.Fail<bool>(ex.Message).ToResultDto();
        }
    }

    // Basic read operations
    public async Task<ResultDto<PatientMappingDto>> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Getting PatientMapping with Id {Id}", id);
            
            // A failure from the manager, such as a missing id, is returned with its original
            // errors, and MapToDto only runs on success.
            var result = await _patientMappingManager.GetAsync(id, cancellationToken);
            if (result.IsFailed)
            {
                return Result.Fail<PatientMappingDto>(result.Errors).ToResultDto();
            }

            var dto = MapToDto(result.Value);
            return Result.Ok(dto).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting PatientMapping with Id {Id}", id);
            return Result.Fail<PatientMappingDto>(ex.Message).ToResultDto();
        }
    }

    public async Task<ResultDto<List<PatientMappingDto>>> GetListAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Getting list of PatientMappings");
            
            var queryable = await _patientMappingManager.GetQueryableAsync();
            // Loads every mapping with no filter or paging. An empty table yields a successful
            // empty list.
            var entities = await queryable.ToListAsync(cancellationToken);
            
            // Maps in memory after the query has finished, so MapToDto never has to be translated
            // by EF Core.
            var dtos = entities.Select(MapToDto).ToList();
            
            return Result.Ok(dtos).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting list of PatientMappings");
            return Result.Fail<List<PatientMappingDto>>(ex.Message).ToResultDto();
        }
    }

    public async Task<ResultDto<PatientMappingDto>> GetByExternalPatientIdAsync(Guid externalPatientId, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Getting PatientMapping by ExternalPatientId {ExternalPatientId}", externalPatientId);
            
            // Lookup by the external system's Guid, following the same pattern as GetAsync:
            // manager errors pass through and only a success is mapped.
            var result = await _patientMappingManager.GetByExternalPatientIdAsync(externalPatientId, cancellationToken);
            if (result.IsFailed)
            {
                return Result.Fail<PatientMappingDto>(result.Errors).ToResultDto();
            }

            var dto = MapToDto(result.Value);
            return Result.Ok(dto).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting PatientMapping by ExternalPatientId {ExternalPatientId}", externalPatientId);
            return Result.Fail<PatientMappingDto>(ex.Message).ToResultDto();
        }
    }

    public async Task<ResultDto<PatientMappingDto>> GetByExternalPatientCodeAsync(string externalPatientCode, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Getting PatientMapping by ExternalPatientCode {ExternalPatientCode}", externalPatientCode);
            
            // The code is passed to the manager as given, with no trimming or null check here, so
            // any matching rules are the manager's.
            var result = await _patientMappingManager.GetByExternalPatientCodeAsync(externalPatientCode, cancellationToken);
            if (result.IsFailed)
            {
                return Result.Fail<PatientMappingDto>(result.Errors).ToResultDto();
            }

            var dto = MapToDto(result.Value);
            return Result.Ok(dto).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting PatientMapping by ExternalPatientCode {ExternalPatientCode}", externalPatientCode);
            return Result.Fail<PatientMappingDto>(ex.Message).ToResultDto();
        }
    }

    public async Task<ResultDto<PatientMappingDto>> GetByLisPatientIdAsync(int lisPatientId, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Getting PatientMapping by LisPatientId {LisPatientId}", lisPatientId);
            
            // The LIS side uses an int key, unlike the Guid keys on the external side.
            var result = await _patientMappingManager.GetByLisPatientIdAsync(lisPatientId, cancellationToken);
            if (result.IsFailed)
            {
                return Result.Fail<PatientMappingDto>(result.Errors).ToResultDto();
            }

            var dto = MapToDto(result.Value);
            return Result.Ok(dto).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting PatientMapping by LisPatientId {LisPatientId}", lisPatientId);
            return Result.Fail<PatientMappingDto>(ex.Message).ToResultDto();
        }
    }

    #region Helper Methods
    
    /// <summary>
    /// Copies four fields only. The mapping's own Id is not in the DTO, so callers of these read
    /// methods never receive the key that GetAsync expects.
    /// </summary>
    private static PatientMappingDto MapToDto(PatientMappingEntity entity)
    {
        return new PatientMappingDto
        {
            ExternalPatientId = entity.ExternalPatientId,
            ExternalPatientCode = entity.ExternalPatientCode,
            LisPatientHisCode = entity.LisPatientHisCode,
            LisPatientId = entity.LisPatientId
        };
    }
    
    #endregion
}

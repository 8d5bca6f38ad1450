/*
 * Exposes doctor mappings between an external doctor and a local LIS doctor by delegating to
 * IDoctorMappingManager and converting its FluentResults outcomes into ResultDto values. Every
 * public method wraps its work in try/catch, so errors come back as a failed ResultDto carrying
 * the exception message instead of being thrown. CreateAsync builds creation args with a freshly
 * generated Guid. The lookup methods forward manager failures unchanged and turn a found entity
 * into a DTO through MapToDto. GetListAsync reads every row through the manager's queryable, using
 * EF Core.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Managers;
using GARDENOR.LIS.AntiCorruption.DTOs.DoctorMapping;
using GARDENOR.LIS.AntiCorruption.Args.DoctorMapping;
using GARDENOR.LIS.AntiCorruption.Localization;
using gardenor.lims;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Services;
using Volo.Abp.Guids;
using Microsoft.EntityFrameworkCore;


namespace GARDENOR.LIS.AntiCorruption.Services;

public class DoctorMappingService :
    ApplicationService,
    IDoctorMappingService
{
    private readonly IDoctorMappingManager _manager;
    private readonly ILogger<DoctorMappingService> _logger;
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;
    /// <summary>
    /// Supplies the Id for each new mapping, so callers never choose it.
    /// </summary>
    private readonly IGuidGenerator _guidGenerator;

    public DoctorMappingService(
        IDoctorMappingManager manager,
        ILogger<DoctorMappingService> logger,
        IStringLocalizer<AntiCorruptionResource> localizer,
        IGuidGenerator guidGenerator)
    {
        _manager = manager;
        _logger = logger;
        _localizer = localizer;
        _guidGenerator = guidGenerator;
    }

    /// <summary>
    /// Creates a new mapping between an external doctor and a local LIS doctor.
    /// </summary>
    public async Task<ResultDto> CreateAsync(CreateDoctorMappingDto input, CancellationToken cancellationToken = default)
    {
        try
        {
            // The Id is generated here rather than taken from the input DTO.
            var createMappingArgs = new CreateDoctorMappingArgs
            {
                Id = _guidGenerator.Create(),
                ExternalDoctorId = input.ExternalDoctorId,
                ExternalDoctorCode = input.ExternalDoctorCode,
                LisDoctorId = input.LisDoctorId
            };

            var mappingResult = await _manager.CreateAsync(createMappingArgs, cancellationToken);
            if (mappingResult.IsFailed)
            {
                // The log joins every error message into one line, for example "A, B", while the
                // caller below only ever sees the first.
                _logger.LogError("ACL Service: DoctorMapping creation failed for ExternalDoctorId {ExternalDoctorId}, errors: {Errors}", 
                    input.ExternalDoctorId, string.Join(", ", mappingResult.Errors.Select(e => e.Message)));
                // Returns only the first error message, or the localized fallback text when the
                // failed result has no errors. Result.Fail<bool> is collapsed into the non-generic
                // ResultDto that this method returns.
                return Result.Fail<bool>(mappingResult.Errors.FirstOrDefault()?.Message ?? _localizer["DoctorMapping:FailedToCreateDoctorMapping"]).ToResultDto();
            }

            _logger.LogInformation("ACL Service: DoctorMapping created successfully for ExternalDoctorId {ExternalDoctorId}, LisDoctorId {LisDoctorId}", 
                input.ExternalDoctorId, input.LisDoctorId);

            // Success carries no payload, so the caller is not told the generated Id.
            return Result.Ok().ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error creating DoctorMapping for ExternalDoctorId {ExternalDoctorId}", input.ExternalDoctorId);
            // The raw exception message is passed back to the caller as the failure text.
            return Result.Fail<bool>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Gets a doctor mapping by its unique identifier.
    /// </summary>
    public async Task<ResultDto<DoctorMappingDto>> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Getting DoctorMapping with Id {Id}", id);

            var result = await _manager.GetAsync(id, cancellationToken);
            // Unlike CreateAsync, all manager errors are forwarded unchanged, including the "not
            // found" case if the manager reports it as a failure.
            if (result.IsFailed)
            {
                return Result.Fail<DoctorMappingDto>(result.Errors).ToResultDto();
            }

            var dto = MapToDto(result.Value);
            return Result.Ok(dto).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting DoctorMapping with Id {Id}", id);
            return Result.Fail<DoctorMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Gets a list of all doctor mappings.
    /// </summary>
    public async Task<ResultDto<List<DoctorMappingDto>>> GetListAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Getting list of DoctorMappings");

            // Only ToListAsync receives the cancellation token. GetQueryableAsync is called
            // without it.
            var queryable = await _manager.GetQueryableAsync();
            // Materializes the entire set with no filter or paging. An empty table yields an Ok
            // result with an empty list, not a failure.
            var entities = await queryable.ToListAsync(cancellationToken);
            // Mapping runs in memory after the query, so MapToDto is never translated to SQL.
            var dtos = entities.Select(MapToDto).ToList();

            return Result.Ok(dtos).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting list of DoctorMappings");
            return Result.Fail<List<DoctorMappingDto>>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Gets a doctor mapping by its external doctor ID.
    /// </summary>
    public async Task<ResultDto<DoctorMappingDto>> GetByExternalDoctorIdAsync(Guid externalDoctorId, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Getting DoctorMapping by ExternalDoctorId {ExternalDoctorId}", externalDoctorId);

            var result = await _manager.GetByExternalDoctorIdAsync(externalDoctorId, cancellationToken);
            // A failed lookup returns the manager's errors as-is, so the failure semantics for a
            // missing ExternalDoctorId are defined by the manager.
            if (result.IsFailed)
            {
                return Result.Fail<DoctorMappingDto>(result.Errors).ToResultDto();
            }

            var dto = MapToDto(result.Value);
            return Result.Ok(dto).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting DoctorMapping by ExternalDoctorId {ExternalDoctorId}", externalDoctorId);
            return Result.Fail<DoctorMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Gets a doctor mapping by its external doctor code.
    /// </summary>
    public async Task<ResultDto<DoctorMappingDto>> GetByExternalDoctorCodeAsync(string externalDoctorCode, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Getting DoctorMapping by ExternalDoctorCode {ExternalDoctorCode}", externalDoctorCode);

            // The code is passed straight through without trimming or null checks. How a null or
            // empty code behaves depends on the manager, and any exception it throws is caught
            // below.
            var result = await _manager.GetByExternalDoctorCodeAsync(externalDoctorCode, cancellationToken);
            if (result.IsFailed)
            {
                return Result.Fail<DoctorMappingDto>(result.Errors).ToResultDto();
            }

            var dto = MapToDto(result.Value);
            return Result.Ok(dto).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting DoctorMapping by ExternalDoctorCode {ExternalDoctorCode}", externalDoctorCode);
            return Result.Fail<DoctorMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Gets a doctor mapping by its LIS doctor ID.
    /// </summary>
    public async Task<ResultDto<DoctorMappingDto>> GetByLisDoctorIdAsync(int lisDoctorId, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Getting DoctorMapping by LisDoctorId {LisDoctorId}", lisDoctorId);

            var result = await _manager.GetByLisDoctorIdAsync(lisDoctorId, cancellationToken);
            // Follows the same pattern as the other lookups: manager errors pass through, and on
            // success the entity is converted by MapToDto.
            if (result.IsFailed)
            {
                return Result.Fail<DoctorMappingDto>(result.Errors).ToResultDto();
            }

            var dto = MapToDto(result.Value);
            return Result.Ok(dto).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting DoctorMapping by LisDoctorId {LisDoctorId}", lisDoctorId);
            return Result.Fail<DoctorMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Copies only ExternalDoctorId, ExternalDoctorCode and LisDoctorId. The entity's own Id is not
    /// set on the DTO, so results from GetAsync and GetListAsync do not carry the key used to fetch
    /// them.
    /// </summary>
    private static DoctorMappingDto MapToDto(GARDENOR.LIS.AntiCorruption.Entities.DoctorMappingEntity entity)
    {
        return new DoctorMappingDto
        {
            ExternalDoctorId = entity.ExternalDoctorId,
            ExternalDoctorCode= entity.ExternalDoctorCode,
            LisDoctorId =entity.LisDoctorId
        };
    }
}

/*
 * Exposes coverage plan mappings, which link an external coverage plan id and code to an integer
 * LIS price plan id, through an application service that leaves all storage to
 * ICoveragePlanMappingManager. Each public method wraps its work in try/catch and turns caught
 * exceptions into a failed Result converted with ToResultDto, carrying the exception message.
 * Whole-catalog reads compose EF Core queries over the manager's queryable, while single-record
 * reads call manager lookups that already return FluentResults and pass their errors on. Every DTO
 * is built by the one static mapper at the end, and creation assigns the new id here before the
 * manager receives the data.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Guids;
using gardenor.lims;
using FluentResults;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using GARDENOR.LIS.AntiCorruption.Managers;
using GARDENOR.LIS.AntiCorruption.Args.CoveragePlanMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.DTOs.CoveragePlanMapping;
using GARDENOR.LIS.AntiCorruption.Localization;

namespace GARDENOR.LIS.AntiCorruption.Services;

/// <summary>
/// Lightweight ACL app service for creating and querying coverage plan mappings.
/// </summary>
public class CoveragePlanMappingAppService : ApplicationService, ICoveragePlanMappingAppService
{
    private readonly ILogger<CoveragePlanMappingAppService> _logger;
    private readonly ICoveragePlanMappingManager _manager;
    /// <summary>
    /// Supplies the Id of each new mapping, so the key is fixed in this service before the
    /// manager's CreateAsync runs.
    /// </summary>
    private readonly IGuidGenerator _guidGenerator;
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public CoveragePlanMappingAppService(ILogger<CoveragePlanMappingAppService> logger,
        ICoveragePlanMappingManager manager,
        IGuidGenerator guidGenerator,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _logger = logger;
        _manager = manager;
        _guidGenerator = guidGenerator;
        _localizer = localizer;
    }

    /// <summary>
    /// Retrieves all mapped external coverage plan IDs from the ACL service.
    /// This method queries the ACL service's coverage plan mapping catalog and returns
    /// the ExternalCoveragePlanId values that are mapped.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Result containing list of mapped external coverage plan IDs</returns>
    public async Task<ResultDto<List<Guid>>> GetMappedExternalCoveragePlanIdsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Select and Distinct are composed onto this queryable and run as one database query
            // at ToListAsync, so deduplication does not happen in memory.
            var queryable = await _manager.GetQueryableAsync();
            // Distinct means an external plan mapped by several rows appears once; for example
            // rows (A→1), (A→2), (B→3) yield [A, B].
            var mappedIds = await queryable
                .Select(m => m.ExternalCoveragePlanId)
                .Distinct()
                .ToListAsync(cancellationToken);

            _logger.LogInformation("ACL Service: Retrieved {Count} mapped external coverage plan IDs", mappedIds.Count);

            return Result.Ok(mappedIds).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error getting mapped external coverage plan IDs");
            // Only the message reaches the caller; the stack trace is kept solely in the log entry
            // above.
            return Result.Fail<List<Guid>>(ex.Message).ToResultDto();
        }
    }

    /// <inheritdoc />
    public async Task<ResultDto<bool>> CreateCoveragePlanMappingAsync(CreateCoveragePlanMappingDto createDto, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("ACL Service: Creating CoveragePlanMapping for ExternalCoveragePlanId {ExternalId}, LisPricePlanId {LisId}",
                createDto.ExternalCoveragePlanId, createDto.LisPricePlanId);

            // The DTO fields are copied as given; any validation of codes or duplicate external
            // ids is left to the manager.
            var args = new CreateCoveragePlanMappingArgs
            {
                Id = _guidGenerator.Create(),
                ExternalCoveragePlanId = createDto.ExternalCoveragePlanId,
                ExternalCoveragePlanCode = createDto.ExternalCoveragePlanCode,
                LisPricePlanId = createDto.LisPricePlanId
            };

            var result = await _manager.CreateAsync(args, cancellationToken);

            if (result.IsFailed)
            {
                // Only the first manager error's message is kept and any further errors are
                // dropped; the localized text is used when the failed result carries no errors.
                return Result.Fail<bool>(result.Errors.FirstOrDefault()?.Message ?? _localizer["CoveragePlanMapping:FailedToCreateCoveragePlanMapping"]).ToResultDto();
            }

            // Success is reported as a bare true, so the caller does not learn the generated Id
            // from this response.
            return Result.Ok(true).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error creating CoveragePlanMapping for ExternalCoveragePlanId {ExternalId}", createDto.ExternalCoveragePlanId);
            return Result.Fail<bool>(ex.Message).ToResultDto();
        }
    }

    /// <inheritdoc />
    public async Task<ResultDto<CoveragePlanMappingDto>> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Unlike creation, the lookups below forward the manager's whole error list rather
            // than just one message.
            var result = await _manager.GetAsync(id, cancellationToken);

            if (result.IsFailed)
            {
                return Result.Fail<CoveragePlanMappingDto>(result.Errors).ToResultDto();
            }

            // result.Value is read only after the IsFailed check, so the mapper receives an entity
            // only on success.
            return Result.Ok(MapToDto(result.Value)).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting CoveragePlanMapping with Id {Id}", id);
            return Result.Fail<CoveragePlanMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <inheritdoc />
    public async Task<ResultDto<List<CoveragePlanMappingDto>>> GetListAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var queryable = await _manager.GetQueryableAsync();
            // Loads every mapping row in one query with no filter or paging, so the response grows
            // with the table.
            var entities = await queryable.ToListAsync(cancellationToken);
            // Conversion happens in memory after the query, through the same mapper used by the
            // single-record reads.
            var dtos = entities.Select(MapToDto).ToList();
            
            return Result.Ok(dtos).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting list of CoveragePlanMappings");
            return Result.Fail<List<CoveragePlanMappingDto>>(ex.Message).ToResultDto();
        }
    }

    /// <inheritdoc />
    public async Task<ResultDto<CoveragePlanMappingDto>> GetByExternalCoveragePlanIdAsync(Guid externalCoveragePlanId, CancellationToken cancellationToken = default)
    {
        try
        {
            // The lookup is delegated as is; what happens when several mappings share the external
            // id is decided by the manager.
            var result = await _manager.GetByExternalCoveragePlanIdAsync(externalCoveragePlanId, cancellationToken);

            if (result.IsFailed)
            {
                return Result.Fail<CoveragePlanMappingDto>(result.Errors).ToResultDto();
            }

            return Result.Ok(MapToDto(result.Value)).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting CoveragePlanMapping by ExternalCoveragePlanId {ExternalId}", externalCoveragePlanId);
            return Result.Fail<CoveragePlanMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <inheritdoc />
    public async Task<ResultDto<CoveragePlanMappingDto>> GetByExternalCoveragePlanCodeAsync(string externalCoveragePlanCode, CancellationToken cancellationToken = default)
    {
        try
        {
            // The code is passed through without trimming or case changes, so matching follows the
            // manager's comparison.
            var result = await _manager.GetByExternalCoveragePlanCodeAsync(externalCoveragePlanCode, cancellationToken);

            if (result.IsFailed)
            {
                return Result.Fail<CoveragePlanMappingDto>(result.Errors).ToResultDto();
            }

            return Result.Ok(MapToDto(result.Value)).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting CoveragePlanMapping by ExternalCoveragePlanCode {Code}", externalCoveragePlanCode);
            return Result.Fail<CoveragePlanMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <inheritdoc />
    public async Task<ResultDto<CoveragePlanMappingDto>> GetByLisPricePlanIdAsync(int lisPricePlanId, CancellationToken cancellationToken = default)
    {
        try
        {
            // The LIS side is keyed by an int, not a Guid, matching the LisPricePlanId type on the
            // entity and DTO.
            var result = await _manager.GetByLisPricePlanIdAsync(lisPricePlanId, cancellationToken);

            if (result.IsFailed)
            {
                return Result.Fail<CoveragePlanMappingDto>(result.Errors).ToResultDto();
            }

            return Result.Ok(MapToDto(result.Value)).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting CoveragePlanMapping by LisPricePlanId {LisId}", lisPricePlanId);
            return Result.Fail<CoveragePlanMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Copies exactly four fields; a field added to the entity or DTO stays empty in every read
    /// response until it is copied here as well.
    /// </summary>
    private static CoveragePlanMappingDto MapToDto(CoveragePlanMappingEntity entity)
    {
        return new CoveragePlanMappingDto
        {
            Id = entity.Id,
            ExternalCoveragePlanId = entity.ExternalCoveragePlanId,
            ExternalCoveragePlanCode = entity.ExternalCoveragePlanCode,
            LisPricePlanId = entity.LisPricePlanId
        };
    }
}

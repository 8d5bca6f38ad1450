/*
 * Exposes mappings that link an external branch, known by a Guid id and a string code, to an
 * integer LIS branch id, by delegating to IBranchMappingManager. Each public method calls the
 * manager and turns its FluentResults outcome into a ResultDto with ToResultDto. Each also catches
 * any exception, logs it and returns a failed result carrying the exception message, so callers
 * get failures as data rather than as thrown exceptions. Read methods convert entities with
 * MapToDto. Creation assigns the mapping id here through IGuidGenerator before handing the
 * arguments to the manager.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.BranchMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.BranchMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using gardenor.lims;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Guids;

namespace GARDENOR.LIS.AntiCorruption.Services;

public class BranchMappingService :
  ApplicationService
  , IBranchMappingService
{
  private readonly IBranchMappingManager _manager;
  private readonly ILogger<BranchMappingService> _logger;
  private readonly IStringLocalizer<AntiCorruptionResource> _localizer;
  private readonly IGuidGenerator _guidGenerator;

  public BranchMappingService(
      IBranchMappingManager manager,
      ILogger<BranchMappingService> logger,
      IStringLocalizer<AntiCorruptionResource> localizer,
      IGuidGenerator guidGenerator)
  {
    _manager = manager;
    _logger = logger;
    _localizer = localizer;
    _guidGenerator = guidGenerator;
  }

  public async Task<ResultDto> CreateAsync(CreateBranchMappingDto input, CancellationToken cancellationToken = default)
  {
    try
    {
      // The new mapping's Id comes from IGuidGenerator in this method, so neither the caller nor
      // the DTO supplies it.
      var createMappingArgs = new CreateBranchMappingArgs
      {
        Id = _guidGenerator.Create(),
        ExternalBranchId = input.ExternalBranchId,
        ExternalBranchCode = input.ExternalBranchCode,
        LisBranchId = input.LisBranchId,
      };

      var mappingResult = await _manager.CreateAsync(createMappingArgs, cancellationToken);
      if (mappingResult.IsFailed)
      {
        // Every manager error message is joined into the log entry, but only the first one reaches
        // the caller below.
        _logger.LogError(
            "ACL Service: BranchMapping creation failed for ExternalBranchId {ExternalBranchId}, errors: {Errors}",
            input.ExternalBranchId,
            string.Join(", ", mappingResult.Errors.Select(e => e.Message)));

        // If the failed result has no errors, FirstOrDefault gives null and the localized generic
        // message is used instead.
        return Result.Fail<bool>(mappingResult.Errors.FirstOrDefault()?.Message
              ?? _localizer["BranchMapping:FailedToCreateBranchMapping"])
              .ToResultDto();
      }

      _logger.LogInformation(
          "ACL Service: BranchMapping created successfully for ExternalBranchId {ExternalBranchId}, LisBranchId {LisBranchId}",
          input.ExternalBranchId,
          input.LisBranchId);

      // Success carries no payload, so the generated Id is not returned to the caller.
      return Result.Ok().ToResultDto();
    }
    catch (Exception ex)
    {
      _logger.LogError(
          ex,
          "ACL Service: Error creating BranchMapping for ExternalBranchId {ExternalBranchId}",
          input.ExternalBranchId);

      // The raw exception message becomes the failure message returned to the caller.
      return Result.Fail<bool>(ex.Message).ToResultDto();
    }
  }

  /// <summary>
  /// Calls the same manager method as GetByExternalBranchIdAsync and maps the result the same way,
  /// so both return the same outcome for a given id.
  /// </summary>
  public async Task<ResultDto<BranchMappingDto>> GetExternalBranchAsync(Guid externalBranchId, CancellationToken cancellationToken = default)
  {
    try
    {
      _logger.LogInformation("Getting ExternalBranchMapping with ExternalBranchId {Id}", externalBranchId);

      var result = await _manager.GetByExternalBranchIdAsync(externalBranchId, cancellationToken);

      // All manager errors are passed through unchanged, whereas CreateAsync keeps only the first.
      if (result.IsFailed)
        return Result.Fail<BranchMappingDto>(result.Errors).ToResultDto();

      var dto = MapToDto(result.Value);

      return Result.Ok(dto).ToResultDto();
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Error getting ExternalOrderMapping with Id {Id}", externalBranchId);
      return Result.Fail<BranchMappingDto>(ex.Message).ToResultDto();
    }
  }

  public async Task<ResultDto<List<BranchMappingDto>>> GetListAsync(CancellationToken cancellationToken = default)
  {
    try
    {
      _logger.LogInformation("Getting list of ExternalOrderMappings");

      // The queryable is awaited first and then materialized with the cancellation token.
      var queryable = await _manager.GetQueryableAsync();

      // No filter or paging is applied, so every mapping row is loaded. An empty table still
      // yields Ok with an empty list.
      var entities = await queryable.ToListAsync(cancellationToken);

      var dtos = entities.Select(MapToDto).ToList();

      return Result.Ok(dtos).ToResultDto();
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Error getting list of ExternalOrderMappings");
      return Result.Fail<List<BranchMappingDto>>(ex.Message).ToResultDto();
    }
  }

  public async Task<ResultDto<BranchMappingDto>> GetByExternalBranchIdAsync(Guid externalBranchId, CancellationToken cancellationToken = default)
  {
    try
    {
      _logger.LogInformation("Getting ExternalBranchMapping with ExternalBranchId {ExternalBranchId}", externalBranchId);

      var result = await _manager.GetByExternalBranchIdAsync(externalBranchId, cancellationToken);

      if (result.IsFailed)
        return Result.Fail<BranchMappingDto>(result.Errors).ToResultDto();

      var dto = MapToDto(result.Value);

      return Result.Ok(dto).ToResultDto();
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Error getting ExternalBranchMapping with ExternalBranchId {ExternalBranchId}", externalBranchId);
      return Result.Fail<BranchMappingDto>(ex.Message).ToResultDto();
    }
  }

  public async Task<ResultDto<BranchMappingDto>> GetByExternalBranchCodeAsync(string externalBranchCode, CancellationToken cancellationToken = default)
  {
    try
    {
      _logger.LogInformation("Getting ExternalBranchMapping with ExternalBranchCode {ExternalBranchCode}", externalBranchCode);

      var result = await _manager.GetByExternalBranchCodeAsync(externalBranchCode, cancellationToken);

      if (result.IsFailed)
        return Result.Fail<BranchMappingDto>(result.Errors).ToResultDto();

      var dto = MapToDto(result.Value);

      return Result.Ok(dto).ToResultDto();
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Error getting ExternalBranchMapping with ExternalBranchCode {ExternalBranchCode}", externalBranchCode);
      return Result.Fail<BranchMappingDto>(ex.Message).ToResultDto();
    }
  }

  /// <summary>
  /// Looks up by the integer LIS branch id, the reverse direction of the external-id and code
  /// lookups.
  /// </summary>
  public async Task<ResultDto<BranchMappingDto>> GetByLisBranchIdAsync(int lisBranchId, CancellationToken cancellationToken = default)
  {
    try
    {
      _logger.LogInformation("Getting ExternalBranchMapping with LisBranchId {LisBranchId}", lisBranchId);

      var result = await _manager.GetByLisBranchIdAsync(lisBranchId, cancellationToken);

      if (result.IsFailed)
        return Result.Fail<BranchMappingDto>(result.Errors).ToResultDto();

      var dto = MapToDto(result.Value);

      return Result.Ok(dto).ToResultDto();
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Error getting ExternalBranchMapping with LisBranchId {LisBranchId}", lisBranchId);
      return Result.Fail<BranchMappingDto>(ex.Message).ToResultDto();
    }
  }

  /// <summary>
  /// Copies only the three mapping keys. The entity's Id is not carried into the DTO, so callers
  /// identify a mapping by its external id, external code or LIS branch id.
  /// </summary>
  private static BranchMappingDto MapToDto(BranchMappingEntity entity) =>
    new()
    {
      ExternalBranchId = entity.ExternalBranchId,
      ExternalBranchCode = entity.ExternalBranchCode,
      LisBranchId = entity.LisBranchId,
    };
}

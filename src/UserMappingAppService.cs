/*
 * Exposes the mappings between external users (a Guid id plus a code) and LIS users (an int id) as
 * ResultDto results, delegating each lookup, create and delete to the injected mapping manager.
 * The single-mapping lookups, create and delete share one pattern: call the manager, log, turn a
 * failed manager result into a failed result carrying the manager's first error message or a
 * localized fallback, and turn any exception thrown inside the try into a failed result holding
 * the exception message. The mapped-id listing instead queries the manager's queryable directly.
 * Lookups convert entities through MapToDto, while create and delete return true on success. The
 * injected dependencies are the only state and are set once in the constructor.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.UserMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.UserMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using Microsoft.EntityFrameworkCore;
using gardenor.lims;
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

/// <summary>
/// ACL User Mapping service that links external system users to LIS users.
/// Uses managers for domain operations while providing ACL-specific functionality.
/// </summary>
public class UserMappingAppService : ApplicationService, IUserMappingAppService
{
    private readonly ILogger<UserMappingAppService> _logger;
    private readonly IUserMappingManager _userMappingManager;
    /// <summary>
    /// Supplies the new mapping's Id in CreateUserMappingAsync, so the key is chosen here before
    /// the manager sees the arguments.
    /// </summary>
    private readonly IGuidGenerator _guidGenerator;
    /// <summary>
    /// Gives the fallback messages used when a failed manager result has an empty Errors list.
    /// </summary>
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public UserMappingAppService(
        ILogger<UserMappingAppService> logger,
        IUserMappingManager userMappingManager,
        IGuidGenerator guidGenerator,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _logger = logger;
        _userMappingManager = userMappingManager;
        _guidGenerator = guidGenerator;
        _localizer = localizer;
    }

    /// <summary>
    /// Any failed manager result is logged as "not found", but the manager's own message is what
    /// the caller receives.
    /// </summary>
    public async Task<ResultDto<UserMappingDto>> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var result = await _userMappingManager.GetAsync(id, cancellationToken);
            if (result.IsFailed)
            {
                _logger.LogWarning("ACL Service: UserMapping with Id '{Id}' not found.", id);
                // FirstOrDefault yields null for an empty Errors list, so ?. and ?? fall back to
                // the localized Common:NotFound text. When there are several errors, only the
                // first message survives.
                return Result.Fail<UserMappingDto>(result.Errors.FirstOrDefault()?.Message ?? _localizer["Common:NotFound"]).ToResultDto();
            }
            
            _logger.LogInformation("ACL Service: Retrieved UserMapping with Id '{Id}'", id);
            return Result.Ok(MapToDto(result.Value)).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error getting UserMapping with Id '{Id}'", id);
            // An OperationCanceledException from the token is also caught here and comes back as
            // an ordinary failed result, not as a thrown cancellation.
            return Result.Fail<UserMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Returns every distinct external user id that has at least one mapping. This lets a caller
    /// tell which external users are already linked.
    /// </summary>
    public async Task<ResultDto<List<Guid>>> GetMappedExternalUserIdsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var queryable = await _userMappingManager.GetQueryableAsync();
            // Distinct runs before ToListAsync, so the database removes duplicates. For example,
            // two mappings with the same ExternalUserId give one list entry, and no mappings give
            // an empty list that is still a success.
            var mappedIds = await queryable
                .Select(m => m.ExternalUserId)
                .Distinct()
                .ToListAsync(cancellationToken);
            
            _logger.LogInformation("ACL Service: Retrieved {Count} mapped external user IDs", mappedIds.Count);
            return Result.Ok(mappedIds).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error getting mapped external user IDs");
            return Result.Fail<List<Guid>>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Same flow as GetAsync, keyed by the external user's Guid instead of the mapping's own Id.
    /// </summary>
    public async Task<ResultDto<UserMappingDto>> GetByExternalUserIdAsync(Guid externalUserId, CancellationToken cancellationToken = default)
    {
        try
        {
            var result = await _userMappingManager.GetByExternalUserIdAsync(externalUserId, cancellationToken);
            if (result.IsFailed)
            {
                _logger.LogWarning("ACL Service: UserMapping with ExternalUserId '{ExternalUserId}' not found.", externalUserId);
                return Result.Fail<UserMappingDto>(result.Errors.FirstOrDefault()?.Message ?? _localizer["Common:NotFound"]).ToResultDto();
            }

            _logger.LogInformation("ACL Service: Retrieved UserMapping with ExternalUserId '{ExternalUserId}'", externalUserId);
            return Result.Ok(MapToDto(result.Value)).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error getting UserMapping with ExternalUserId '{ExternalUserId}'", externalUserId);
            return Result.Fail<UserMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// The code is passed to the manager unchecked, so how null or empty codes are treated depends
    /// on the manager's result.
    /// </summary>
    public async Task<ResultDto<UserMappingDto>> GetByExternalUserCodeAsync(string externalUserCode, CancellationToken cancellationToken = default)
    {
        try
        {
            var result = await _userMappingManager.GetByExternalUserCodeAsync(externalUserCode, cancellationToken);
            if (result.IsFailed)
            {
                _logger.LogWarning("ACL Service: UserMapping with ExternalUserCode '{ExternalUserCode}' not found.", externalUserCode);
                return Result.Fail<UserMappingDto>(result.Errors.FirstOrDefault()?.Message ?? _localizer["Common:NotFound"]).ToResultDto();
            }

            _logger.LogInformation("ACL Service: Retrieved UserMapping with ExternalUserCode '{ExternalUserCode}'", externalUserCode);
            return Result.Ok(MapToDto(result.Value)).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error getting UserMapping with ExternalUserCode '{ExternalUserCode}'", externalUserCode);
            return Result.Fail<UserMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Looks up by the LIS side of the mapping, the int user id.
    /// </summary>
    public async Task<ResultDto<UserMappingDto>> GetByLisUserIdAsync(int lisUserId, CancellationToken cancellationToken = default)
    {
        try
        {
            var result = await _userMappingManager.GetByLisUserIdAsync(lisUserId, cancellationToken);
            if (result.IsFailed)
            {
                _logger.LogWarning("ACL Service: UserMapping with LisUserId '{LisUserId}' not found.", lisUserId);
                return Result.Fail<UserMappingDto>(result.Errors.FirstOrDefault()?.Message ?? _localizer["Common:NotFound"]).ToResultDto();
            }

            _logger.LogInformation("ACL Service: Retrieved UserMapping with LisUserId '{LisUserId}'", lisUserId);
            return Result.Ok(MapToDto(result.Value)).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error getting UserMapping with LisUserId '{LisUserId}'", lisUserId);
            return Result.Fail<UserMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Builds the creation arguments from the DTO plus a fresh Id and lets the manager create the
    /// mapping. The result only signals success, so the caller does not get the generated Id back.
    /// </summary>
    public async Task<ResultDto<bool>> CreateUserMappingAsync(
        ExternalCreateUserMappingDto createUserMappingDto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("ACL Service: Creating UserMapping for ExternalUserId {ExternalUserId}, LisUserId {LisUserId}",
                createUserMappingDto.ExternalUserId, createUserMappingDto.LisUserId);

            // The Id comes from IGuidGenerator here rather than from the DTO, so callers cannot
            // choose the mapping's key.
            var createMappingArgs = new CreateUserMappingArgs
            {
                Id = _guidGenerator.Create(),
                ExternalUserId = createUserMappingDto.ExternalUserId,
                ExternalUserCode = createUserMappingDto.ExternalUserCode,
                LisUserId = createUserMappingDto.LisUserId
            };

            var mappingResult = await _userMappingManager.CreateAsync(createMappingArgs, cancellationToken);

            if (mappingResult.IsFailed)
            {
                _logger.LogError("ACL Service: UserMapping creation failed for ExternalUserId {ExternalUserId}, errors: {Errors}",
                    createUserMappingDto.ExternalUserId,
                    string.Join(", ", mappingResult.Errors.Select(e => e.Message)));
                // Uses the create-specific localized fallback when the manager fails without
                // attaching any error.
                return Result.Fail<bool>(mappingResult.Errors.FirstOrDefault()?.Message ?? _localizer["UserMapping:FailedToCreateUserMapping"]).ToResultDto();
            }

            _logger.LogInformation("ACL Service: UserMapping created successfully for ExternalUserId {ExternalUserId}, LisUserId {LisUserId}",
                createUserMappingDto.ExternalUserId, createUserMappingDto.LisUserId);

            return Result.Ok(true).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error creating UserMapping for ExternalUserId {ExternalUserId}",
                createUserMappingDto.ExternalUserId);
            return Result.Fail<bool>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Deletes by the mapping's own Id. Whether a missing Id counts as a failure is decided by the
    /// manager's result.
    /// </summary>
    public async Task<ResultDto<bool>> DeleteUserMappingAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("ACL Service: Deleting UserMapping with Id '{Id}'", id);

            var result = await _userMappingManager.DeleteAsync(id, cancellationToken);

            if (result.IsFailed)
            {
                // All error messages go to the log, but the returned failure below keeps only the
                // first, with a delete-specific localized fallback.
                _logger.LogError("ACL Service: UserMapping deletion failed for Id '{Id}', errors: {Errors}",
                    id, string.Join(", ", result.Errors.Select(e => e.Message)));
                return Result.Fail<bool>(result.Errors.FirstOrDefault()?.Message ?? _localizer["UserMapping:FailedToDeleteUserMapping"]).ToResultDto();
            }

            _logger.LogInformation("ACL Service: UserMapping deleted successfully for Id '{Id}'", id);

            return Result.Ok(true).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error deleting UserMapping with Id '{Id}'", id);
            return Result.Fail<bool>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Copies exactly four fields from the entity, so any other entity data is not exposed. It is
    /// only called with result.Value after a successful manager result.
    /// </summary>
    private static UserMappingDto MapToDto(UserMappingEntity entity)
    {
        return new UserMappingDto
        {
            Id = entity.Id,
            ExternalUserId = entity.ExternalUserId,
            ExternalUserCode = entity.ExternalUserCode,
            LisUserId = entity.LisUserId
        };
    }
}

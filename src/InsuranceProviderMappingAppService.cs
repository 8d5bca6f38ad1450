/*
 * Exposes insurance provider mappings to callers as ResultDto values. A mapping links an external
 * provider's Guid and code to an integer LIS insurance company id. Each public async method wraps
 * its work in try/catch, so an exception is logged and returned as a failed result carrying the
 * exception message rather than thrown. Single-record lookups go through the injected manager and
 * pass its failures on. List queries take the manager's IQueryable and run it with Entity
 * Framework Core async operators. Entities become DTOs through one static mapping method, and
 * creation reports only success or failure.
 */
using System.Linq.Expressions;
using ElmeRenLISv2.Common;
using FluentResults;
using gardenor.lims;
using GARDENOR.LIS.AntiCorruption.Args.InsuranceProviderMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.InsuranceProviderMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Services;
using Volo.Abp.Guids;

namespace GARDENOR.LIS.AntiCorruption.Services;

public class InsuranceProviderMappingAppService : ApplicationService, IInsuranceProviderMappingAppService
{
    private readonly ILogger<InsuranceProviderMappingAppService> _logger;
    private readonly IInsuranceProviderMappingManager _manager;
    /// <summary>
    /// Supplies the Id of a new mapping, so the id is fixed here before the manager receives the
    /// creation args.
    /// </summary>
    private readonly IGuidGenerator _guidGenerator;
    /// <summary>
    /// Used only for the fallback message when a failed creation result carries no error of its
    /// own.
    /// </summary>
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public InsuranceProviderMappingAppService(
        ILogger<InsuranceProviderMappingAppService> logger,
        IInsuranceProviderMappingManager manager,
        IGuidGenerator guidGenerator,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _logger = logger;
        _manager = manager;
        _guidGenerator = guidGenerator;
        _localizer = localizer;
    }

    /// <summary>
    /// Gives back each external provider id that has at least one mapping, with each id listed
    /// once. If no mappings exist, the result is a successful empty list rather than a failure.
    /// </summary>
    public async Task<gardenor.lims.ResultDto<List<Guid>>> GetMappedExternalInsuranceProviderIdsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            IQueryable<InsuranceProviderMappingEntity> queryable = await _manager.GetQueryableAsync();
            // Select and Distinct are composed onto the query before ToListAsync, so deduplication
            // is part of the query and only the ids are materialized.
            var mappedIds = await queryable.Select(m => m.ExternalInsuranceProviderId).Distinct().ToListAsync(cancellationToken);
            _logger.LogInformation("ACL Service: Retrieved {Count} mapped external insurance provider IDs", mappedIds.Count);
            return Result.Ok(mappedIds).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error getting mapped external insurance provider IDs");
            return Result.Fail<List<Guid>>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Builds the creation args with a newly generated Id and hands them to the manager. On success
    /// the value is always true. Failure is signalled by the failed result, never by a false value.
    /// </summary>
    public async Task<gardenor.lims.ResultDto<bool>> CreateInsuranceProviderMappingAsync(CreateInsuranceProviderMappingDto createDto, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation(
                "ACL Service: Creating InsuranceProviderMapping for ExternalInsuranceProviderId {ExternalId}, LisInsuranceCompanyId {LisId}",
                createDto.ExternalInsuranceProviderId,
                createDto.LisInsuranceCompanyId);

            CreateInsuranceProviderMappingArgs args = new()
            {
                Id = _guidGenerator.Create(),
                ExternalInsuranceProviderId = createDto.ExternalInsuranceProviderId,
                ExternalInsuranceProviderCode = createDto.ExternalInsuranceProviderCode,
                LisInsuranceCompanyId = createDto.LisInsuranceCompanyId
            };

            var result = await _manager.CreateAsync(args, cancellationToken);
            if (result.IsFailed)
            {
                // Only the first error's message is kept, so if the manager fails with two errors
                // the caller sees just the first. If the failed result has no errors at all, the
                // localized fallback text is used instead.
                return Result.Fail<bool>(result.Errors.FirstOrDefault()?.Message ?? _localizer["InsuranceProviderMapping:FailedToCreateInsuranceProviderMapping"].Value).ToResultDto();
            }

            return Result.Ok(true).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Service: Error creating InsuranceProviderMapping for ExternalInsuranceProviderId {ExternalId}", createDto.ExternalInsuranceProviderId);
            return Result.Fail<bool>(ex.Message).ToResultDto();
        }
    }

    public async Task<gardenor.lims.ResultDto<InsuranceProviderMappingDto>> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var result = await _manager.GetAsync(id, cancellationToken);
            if (result.IsFailed)
            {
                // Unlike creation, the manager's full error list is passed through, so callers get
                // every reason, including a not-found error from the manager.
                return Result.Fail<InsuranceProviderMappingDto>(result.Errors).ToResultDto();
            }

            return Result.Ok(MapToDto(result.Value)).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting InsuranceProviderMapping with Id {Id}", id);
            return Result.Fail<InsuranceProviderMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Loads every mapping with no filter or paging and converts each one to a DTO, so the result
    /// grows with the size of the table.
    /// </summary>
    public async Task<gardenor.lims.ResultDto<List<InsuranceProviderMappingDto>>> GetListAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            IQueryable<InsuranceProviderMappingEntity> queryable = await _manager.GetQueryableAsync();
            // The entities are materialized first, and MapToDto then runs in memory over the
            // loaded list rather than as part of the query.
            List<InsuranceProviderMappingEntity> entities = await queryable.ToListAsync(cancellationToken);
            List<InsuranceProviderMappingDto> dtos = entities.Select(MapToDto).ToList();
            return Result.Ok(dtos).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting list of InsuranceProviderMappings");
            return Result.Fail<List<InsuranceProviderMappingDto>>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Looks the mapping up by the external provider's Guid and passes any manager failure through
    /// unchanged. Whether several matches are possible is decided by the manager, not here.
    /// </summary>
    public async Task<gardenor.lims.ResultDto<InsuranceProviderMappingDto>> GetByExternalInsuranceProviderIdAsync(Guid externalInsuranceProviderId, CancellationToken cancellationToken = default)
    {
        try
        {
            var result = await _manager.GetByExternalInsuranceProviderIdAsync(externalInsuranceProviderId, cancellationToken);
            if (result.IsFailed)
            {
                return Result.Fail<InsuranceProviderMappingDto>(result.Errors).ToResultDto();
            }
            return Result.Ok(MapToDto(result.Value)).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting InsuranceProviderMapping by ExternalInsuranceProviderId {ExternalId}", externalInsuranceProviderId);
            return Result.Fail<InsuranceProviderMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Same flow as the Guid lookup, keyed on the external provider code string. Any matching or
    /// null handling of the code is left to the manager.
    /// </summary>
    public async Task<gardenor.lims.ResultDto<InsuranceProviderMappingDto>> GetByExternalInsuranceProviderCodeAsync(string externalInsuranceProviderCode, CancellationToken cancellationToken = default)
    {
        try
        {
            var result = await _manager.GetByExternalInsuranceProviderCodeAsync(externalInsuranceProviderCode, cancellationToken);
            if (result.IsFailed)
            {
                return Result.Fail<InsuranceProviderMappingDto>(result.Errors).ToResultDto();
            }
            return Result.Ok(MapToDto(result.Value)).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting InsuranceProviderMapping by ExternalInsuranceProviderCode {Code}", externalInsuranceProviderCode);
            return Result.Fail<InsuranceProviderMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Same flow again, keyed on the integer LIS insurance company id, the reverse direction from
    /// the external-key lookups.
    /// </summary>
    public async Task<gardenor.lims.ResultDto<InsuranceProviderMappingDto>> GetByLisInsuranceCompanyIdAsync(int lisInsuranceCompanyId, CancellationToken cancellationToken = default)
    {
        try
        {
            var result = await _manager.GetByLisInsuranceCompanyIdAsync(lisInsuranceCompanyId, cancellationToken);
            if (result.IsFailed)
            {
                return Result.Fail<InsuranceProviderMappingDto>(result.Errors).ToResultDto();
            }
            return Result.Ok(MapToDto(result.Value)).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting InsuranceProviderMapping by LisInsuranceCompanyId {LisId}", lisInsuranceCompanyId);
            return Result.Fail<InsuranceProviderMappingDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Copies the four fields one to one. It is called only on values from successful results, so
    /// the entity is assumed to be present.
    /// </summary>
    private static InsuranceProviderMappingDto MapToDto(InsuranceProviderMappingEntity entity)
    {
        return new InsuranceProviderMappingDto
        {
            Id = entity.Id,
            ExternalInsuranceProviderId = entity.ExternalInsuranceProviderId,
            ExternalInsuranceProviderCode = entity.ExternalInsuranceProviderCode,
            LisInsuranceCompanyId = entity.LisInsuranceCompanyId
        };
    }
}

/*
 * Serves read-only lookups of external order mappings, each of which links an external order (id
 * and code) to a LIS visit (id and HIS code). Every public method logs the request, asks the
 * injected manager for the entity, converts it with MapToDto and wraps the outcome with
 * ToResultDto. Failures take two routes: a failed result from the manager is passed on with its
 * own errors, and an exception thrown inside the try is logged and turned into a failed result
 * holding only its message. The service keeps no state beyond its two injected dependencies, so no
 * call order is required.
 */
using GARDENOR.LIS.AntiCorruption.DTOs.ExternalOrderMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Managers;
using gardenor.lims;
using FluentResults;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Microsoft.EntityFrameworkCore;

namespace GARDENOR.LIS.AntiCorruption.Services
{
    public class ExternalOrderMappingAppService : ApplicationService, IExternalOrderMappingAppService
    {
        /// <summary>
        /// The manager is the only data source: single-item lookups come back as FluentResults
        /// results, while the list read goes through its queryable.
        /// </summary>
        private readonly IExternalOrderMappingManager _manager;
        private readonly ILogger<ExternalOrderMappingAppService> _logger;

        public ExternalOrderMappingAppService(
           IExternalOrderMappingManager manager,
            ILogger<ExternalOrderMappingAppService> logger)
        {
            _manager = manager;
            _logger = logger;
        }

        public async Task<ResultDto<ExternalOrderMappingDto>> GetAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogInformation("Getting ExternalOrderMapping with Id {Id}", id);
                // A failed manager result must be rebuilt as a new failed result of the DTO type,
                // because a failed entity result cannot be returned where a DTO result is
                // expected. result.Value is read only after the IsFailed check, since
                // FluentResults throws when Value is read on a failed result.
                var result = await _manager.GetAsync(id, cancellationToken);
                if (result.IsFailed)
                {
                    return Result.Fail<ExternalOrderMappingDto>(result.Errors).ToResultDto();
                }
                var dto = MapToDto(result.Value);
                return Result.Ok(dto).ToResultDto();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting ExternalOrderMapping with Id {Id}", id);
                // Only the exception message reaches the caller. The stack trace survives only in
                // the log entry written just above.
                return Result.Fail<ExternalOrderMappingDto>(ex.Message).ToResultDto();
            }
        }

        public async Task<ResultDto<List<ExternalOrderMappingDto>>> GetListAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogInformation("Getting list of ExternalOrderMappings");
                // No filter or paging is applied, so every mapping the queryable exposes is
                // loaded. The query runs at ToListAsync, so database errors surface there and are
                // caught below. An empty table yields a successful empty list, not a failure.
                var queryable = await _manager.GetQueryableAsync();
                var entities = await queryable.ToListAsync(cancellationToken);
                // Mapping runs in memory after the rows are loaded, so MapToDto is never
                // translated into a database query.
                var dtos = entities.Select(MapToDto).ToList();
                return Result.Ok(dtos).ToResultDto();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting list of ExternalOrderMappings");
                return Result.Fail<List<ExternalOrderMappingDto>>(ex.Message).ToResultDto();
            }
        }

        public async Task<ResultDto<ExternalOrderMappingDto>> GetByExternalOrderIdAsync(Guid externalOrderId, CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogInformation("Getting ExternalOrderMapping by ExternalOrderId {ExternalOrderId}", externalOrderId);
                // This lookup and the three below follow the same pattern as GetAsync. Only the
                // key and the manager method differ. Whether a missing row counts as a failure is
                // decided by the manager, not here.
                var result = await _manager.GetByExternalOrderIdAsync(externalOrderId, cancellationToken);
                if (result.IsFailed)
                {
                    return Result.Fail<ExternalOrderMappingDto>(result.Errors).ToResultDto();
                }
                var dto = MapToDto(result.Value);
                return Result.Ok(dto).ToResultDto();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting ExternalOrderMapping by ExternalOrderId {ExternalOrderId}", externalOrderId);
                return Result.Fail<ExternalOrderMappingDto>(ex.Message).ToResultDto();
            }
        }

        public async Task<ResultDto<ExternalOrderMappingDto>> GetByExternalOrderCodeAsync(string code, CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogInformation("Getting ExternalOrderMapping by ExternalOrderCode {ExternalOrderCode}", code);
                // The code string goes to the manager unchanged, with no trimming or null check in
                // this method. How an empty or null code is handled depends on the manager.
                var result = await _manager.GetByExternalOrderCodeAsync(code, cancellationToken);
                if (result.IsFailed)
                {
                    return Result.Fail<ExternalOrderMappingDto>(result.Errors).ToResultDto();
                }
                var dto = MapToDto(result.Value);
                return Result.Ok(dto).ToResultDto();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting ExternalOrderMapping by ExternalOrderCode {ExternalOrderCode}", code);
                return Result.Fail<ExternalOrderMappingDto>(ex.Message).ToResultDto();
            }
        }

        public async Task<ResultDto<ExternalOrderMappingDto>> GetByLisVisitIdAsync(long lisVisitId, CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogInformation("Getting ExternalOrderMapping by LisVisitId {LisVisitId}", lisVisitId);
                // A long visit id is used here, while the external order is keyed by a Guid, so
                // the two sides of a mapping use different key types.
                var result = await _manager.GetByLisVisitIdAsync(lisVisitId, cancellationToken);
                if (result.IsFailed)
                {
                    return Result.Fail<ExternalOrderMappingDto>(result.Errors).ToResultDto();
                }
                var dto = MapToDto(result.Value);
                return Result.Ok(dto).ToResultDto();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting ExternalOrderMapping by LisVisitId {LisVisitId}", lisVisitId);
                return Result.Fail<ExternalOrderMappingDto>(ex.Message).ToResultDto();
            }
        }

        public async Task<ResultDto<ExternalOrderMappingDto>> GetByLisVisitHisCodeAsync(string code, CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogInformation("Getting ExternalOrderMapping by LisVisitHisCode {LisVisitHisCode}", code);
                var result = await _manager.GetByLisVisitHisCodeAsync(code, cancellationToken);
                if (result.IsFailed)
                {
                    return Result.Fail<ExternalOrderMappingDto>(result.Errors).ToResultDto();
                }
                var dto = MapToDto(result.Value);
                return Result.Ok(dto).ToResultDto();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting ExternalOrderMapping by LisVisitHisCode {LisVisitHisCode}", code);
                return Result.Fail<ExternalOrderMappingDto>(ex.Message).ToResultDto();
            }
        }

        /// <summary>
        /// Copies the eight fields one-to-one with no conversion. A field added to the entity stays
        /// absent from the DTO until it is added here. A null entity would throw inside this
        /// method, and the calling method's catch would return that as a failed result.
        /// </summary>
        private static ExternalOrderMappingDto MapToDto(ExternalOrderMappingEntity entity)
        {
            return new ExternalOrderMappingDto
            {
                Id = entity.Id,
                TenantId = entity.TenantId,
                ExternalOrderId = entity.ExternalOrderId,
                ExternalOrderCode = entity.ExternalOrderCode,
                LisVisitId = entity.LisVisitId,
                LisVisitHisCode = entity.LisVisitHisCode,
                CreationTime = entity.CreationTime,
                LastModificationTime = entity.LastModificationTime
            };
        }
    }
}

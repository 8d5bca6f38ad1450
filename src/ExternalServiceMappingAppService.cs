/*
 * Exposes external-service mapping records by handing lookups, creation, update and deletion to an
 * injected mapping manager and turning its FluentResults outcomes into ResultDto responses. Each
 * read passes a manager failure's errors through unchanged, turns a successful but null value into
 * a localized not-found error, and otherwise maps the entity to a DTO. Update and delete first
 * look the mapping up by external service id and then act on that record's own Id. Writes derive
 * both LIS fields from the external service code.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using gardenor.lims;
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;

namespace GARDENOR.LIS.AntiCorruption.Services;

public class ExternalServiceMappingAppService : ApplicationService, IExternalServiceMappingAppService
{
    /// <summary>
    /// Every read and write in this class goes through this manager, which returns FluentResults
    /// results rather than throwing for expected failures.
    /// </summary>
    private readonly IExternalServiceMappingManager _externalServiceMappingManager;
    /// <summary>
    /// Supplies the not-found messages, keyed "Service:ServiceMappingNotFound" for single lookups
    /// and "ExternalServiceMapping:NoServiceMappingsFound" for the list lookup.
    /// </summary>
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public ExternalServiceMappingAppService(IExternalServiceMappingManager externalServiceMappingManager, IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _externalServiceMappingManager = externalServiceMappingManager;
        _localizer = localizer;
    }

    public async Task<ResultDto<ExternalServiceMappingDto>> GetByIdAsync(Guid id)
    {
        var result = await _externalServiceMappingManager.GetAsync(id);

        if (result.IsFailed)
            return Result.Fail<ExternalServiceMappingDto>(result.Errors).ToResultDto();

        // A successful result can still carry a null value, so the null case gets its own
        // localized error instead of being mapped into a DTO.
        if (result.Value == null)
            return Result.Fail<ExternalServiceMappingDto>(_localizer["Service:ServiceMappingNotFound"]).ToResultDto();

        return Result.Ok(ToExternalServiceMappingDto(result.Value)).ToResultDto();
    }

    public async Task<ResultDto<ExternalServiceMappingDto>> GetByExternalServiceIdAsync(Guid externalServiceId)
    {
        var result = await _externalServiceMappingManager.GetByExternalServiceIdAsync(externalServiceId);

        if (result.IsFailed)
            return Result.Fail<ExternalServiceMappingDto>(result.Errors).ToResultDto();

        if (result.Value == null)
            return Result.Fail<ExternalServiceMappingDto>(_localizer["Service:ServiceMappingNotFound"]).ToResultDto();

        return Result.Ok(ToExternalServiceMappingDto(result.Value)).ToResultDto();
    }

    public async Task<ResultDto<ExternalServiceMappingDto>> GetByExternalServiceCodeAsync(string externalServiceCode)
    {
        var result = await _externalServiceMappingManager.GetByExternalServiceCodeAsync(externalServiceCode);

        if (result.IsFailed)
            return Result.Fail<ExternalServiceMappingDto>(result.Errors).ToResultDto();

        if (result.Value == null)
            return Result.Fail<ExternalServiceMappingDto>(_localizer["Service:ServiceMappingNotFound"]).ToResultDto();

        return Result.Ok(ToExternalServiceMappingDto(result.Value)).ToResultDto();
    }

    public async Task<ResultDto<ExternalServiceMappingDto>> GetByLisAnalysisIdAsync(int lisAnalysisId)
    {
        var result = await _externalServiceMappingManager.GetByLisAnalysisIdAsync(lisAnalysisId);
        if (result.IsFailed)
            return Result.Fail<ExternalServiceMappingDto>(result.Errors).ToResultDto();

        if (result.Value == null)
            return Result.Fail<ExternalServiceMappingDto>(_localizer["Service:ServiceMappingNotFound"]).ToResultDto();

        return Result.Ok(ToExternalServiceMappingDto(result.Value)).ToResultDto();
    }

    public async Task<ResultDto<ExternalServiceMappingDto>> GetByLisAnalysisHisCodeAsync(string lisAnalysisHisCode)
    {
        var result = await _externalServiceMappingManager.GetByLisAnalysisHisCodeAsync(lisAnalysisHisCode);
        if (result.IsFailed)
            return Result.Fail<ExternalServiceMappingDto>(result.Errors).ToResultDto();

        if (result.Value == null)
            return Result.Fail<ExternalServiceMappingDto>(_localizer["Service:ServiceMappingNotFound"]).ToResultDto();

        return Result.Ok(ToExternalServiceMappingDto(result.Value)).ToResultDto();
    }

    public async Task<ResultDto<List<ExternalServiceMappingDto>>> GetByExternalServiceIdsAsync(List<Guid> externalServiceIds)
    {
        var result = await _externalServiceMappingManager.GetByExternalServiceIdsAsync(externalServiceIds);
        if (result.IsFailed)
            return Result.Fail<List<ExternalServiceMappingDto>>(result.Errors).ToResultDto();

        // An empty list is reported as a failure, not as an empty success. For example, ids [a, b]
        // with no mappings give the NoServiceMappingsFound error.
        if (result.Value == null || !result.Value.Any())
            return Result.Fail<List<ExternalServiceMappingDto>>(_localizer["ExternalServiceMapping:NoServiceMappingsFound"]).ToResultDto();

        // Each entity goes through ToExternalServiceMappingDto, and the order the manager returned
        // is kept.
        return Result.Ok(result.Value.Select(ToExternalServiceMappingDto).ToList()).ToResultDto();
    }

    public async Task<ResultDto> AddServiceAsync(ExternalServiceMappingDto input)
    {
        // The new record's Id comes from the ApplicationService GuidGenerator, not from the input.
        // Code "1042" yields LisAnalysisHisCode "1042" and LisAnalysisId 1042. A non-numeric code
        // such as "A12" makes int.Parse throw before the manager is called.
        var mappingDto = new CreateExternalServiceMappingArgs
        {
            Id = GuidGenerator.Create(),
            ExternalServiceId = input.ExternalServiceId,
            ExternalServiceCode = input.ExternalServiceCode,
            LisAnalysisHisCode = input.ExternalServiceCode,
            LisAnalysisId = int.Parse(input.ExternalServiceCode)
        };
        var createResult = await _externalServiceMappingManager.CreateAsync(mappingDto);
        // On success the created value, if any, is dropped and only an empty Ok is returned.
        return createResult.IsFailed
            ? Result.Fail(createResult.Errors).ToResultDto()
            : Result.Ok().ToResultDto();
    }

    public async Task<ResultDto> UpdateAsync(ExternalServiceMappingDto input)
    {
        var existing = await _externalServiceMappingManager.GetByExternalServiceIdAsync(input.ExternalServiceId);
        // Unlike the read methods, a lookup failure's own errors are replaced here by the single
        // not-found message, so callers cannot tell a manager error from a missing mapping.
        if(existing.IsFailed || existing.Value == null)
            return Result.Fail(_localizer["Service:ServiceMappingNotFound"]).ToResultDto();
        // The update args carry no Id. The record to change is chosen by the looked-up entity's Id
        // below, and the LIS fields are derived from the code just as in AddServiceAsync, with the
        // same int.Parse exception on non-numeric input.
        var updateArgs = new UpdateExternalServiceMappingArgs
        {
            ExternalServiceId = input.ExternalServiceId,
            ExternalServiceCode = input.ExternalServiceCode,
            LisAnalysisHisCode = input.ExternalServiceCode,
            LisAnalysisId = int.Parse(input.ExternalServiceCode)
        };
        var updateResult = await _externalServiceMappingManager.UpdateAsync(existing.Value.Id, updateArgs);
        return updateResult.IsFailed
            ? Result.Fail(updateResult.Errors).ToResultDto()
            : Result.Ok().ToResultDto();
    }

    public async Task<ResultDto> DeleteByExternalServiceIdAsync(Guid externalServiceId)
    {
        var existing = await _externalServiceMappingManager.GetByExternalServiceIdAsync(externalServiceId);
        // This uses the same collapse of lookup failure and null into not-found as UpdateAsync, so
        // a missing mapping never reaches DeleteAsync.
        if (existing.IsFailed || existing.Value == null)
            return Result.Fail(_localizer["Service:ServiceMappingNotFound"]).ToResultDto();
            
        // Deletion uses the stored entity's Id, because the manager's delete takes the record Id
        // rather than the external service id.
        var deleteResult = await _externalServiceMappingManager.DeleteAsync(existing.Value.Id);
        if (deleteResult.IsFailed)
            return Result.Fail(deleteResult.Errors).ToResultDto();
        
        return Result.Ok().ToResultDto();
    }

    #region Private Methods

    /// <summary>
    /// LisAnalysisHisCode in the DTO is filled from the entity's ExternalServiceCode, which matches
    /// what the write methods store in that field.
    /// </summary>
    private ExternalServiceMappingDto ToExternalServiceMappingDto(ExternalServiceMappingEntity entity)
    {
        return new ExternalServiceMappingDto
        {
            ExternalServiceId = entity.ExternalServiceId,
            ExternalServiceCode = entity.ExternalServiceCode,
            LisAnalysisHisCode = entity.ExternalServiceCode,
            LisAnalysisId = entity.LisAnalysisId
        };
    }

    #endregion
}

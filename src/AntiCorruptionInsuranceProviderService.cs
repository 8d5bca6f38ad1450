/*
 * Creates and updates LIS insurance companies for external insurance providers and keeps a mapping
 * from each external provider id to a LIS insurance company id. Both public methods reject null
 * input with a localized message before any other work, then set up a system user context and read
 * the mapping. Create is idempotent: an existing mapping returns success with the stored LIS id,
 * and the adapter is not called. Update requires a mapping, updates the company it points to, then
 * refreshes the stored external code. Failed steps and caught exceptions come back as failed
 * ResultDtos.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Adapters;
using GARDENOR.LIS.AntiCorruption.Args.InsuranceProviderMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.InsuranceProviderMapping;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using gardenor.lims;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Guids;

namespace GARDENOR.LIS.AntiCorruption.Services;

public class AntiCorruptionInsuranceProviderService : ApplicationService, IAntiCorruptionInsuranceProviderService
{
    private readonly ILogger<AntiCorruptionInsuranceProviderService> _logger;
    private readonly ILISInsuranceProviderAdapter _adapter;
    private readonly IInsuranceProviderMappingManager _mappingManager;
    private readonly IGuidGenerator _guidGenerator;
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public AntiCorruptionInsuranceProviderService(
        ILogger<AntiCorruptionInsuranceProviderService> logger,
        ILISInsuranceProviderAdapter adapter,
        IInsuranceProviderMappingManager mappingManager,
        IGuidGenerator guidGenerator,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _logger = logger;
        _adapter = adapter;
        _mappingManager = mappingManager;
        _guidGenerator = guidGenerator;
        _localizer = localizer;
    }

    /// <summary>
    /// Returns the LIS insurance company id either from an existing mapping or from a newly created
    /// company plus its new mapping.
    /// </summary>
    public async Task<ResultDto<CreateInsuranceProviderResultDto>> CreateInsuranceProviderAsync(
        ExternalInsuranceProviderDto externalDto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // This check runs before SetupSystemUserContextAsync, so null input never touches the
            // context or any manager.
            if (externalDto == null)
                return Result.Fail<CreateInsuranceProviderResultDto>(_localizer["InsuranceProvider:ExternalInsuranceProviderDtoNull"]).ToResultDto();

            await _adapter.SetupSystemUserContextAsync();

            _logger.LogInformation(
                "ACL Service: Creating insurance provider for ExternalInsuranceProviderId {ExternalId}, code {Code}",
                externalDto.ExternalInsuranceProviderId,
                externalDto.ExternalInsuranceProviderCode);


            // Check if already mapped
            var existingMapping = await _mappingManager.GetByExternalInsuranceProviderIdAsync(externalDto.ExternalInsuranceProviderId, cancellationToken);
            // Unlike the doctor service, an existing mapping is a success. If external id X is
            // already mapped to 17, the result carries 17 and no second company is created. A
            // failed lookup of any kind is treated as "not mapped".
            if (existingMapping.IsSuccess)
            {
                _logger.LogInformation(
                    "ACL Service: Insurance provider already mapped for ExternalInsuranceProviderId {ExternalId}, LisInsuranceCompanyId {LisId}",
                    externalDto.ExternalInsuranceProviderId,
                    existingMapping.Value.LisInsuranceCompanyId);
                return Result.Ok(new CreateInsuranceProviderResultDto
                {
                    Success = true,
                    LisInsuranceCompanyId = existingMapping.Value.LisInsuranceCompanyId
                }).ToResultDto();
            }

            // Normal flow: call adapter
            var createResult = await _adapter.CreateInsuranceCompanyAsync(externalDto, cancellationToken);
            // Only the adapter's errors are returned, and no mapping is attempted.
            if (createResult.IsFailed)
            {
                return Result.Fail<CreateInsuranceProviderResultDto>(createResult.Errors).ToResultDto();
            }

            // The adapter's value is the new LIS company id, and the mapping records exactly that
            // id.
            var lisInsuranceCompanyId = createResult.Value;

            // Create mapping
            var mappingArgs = new CreateInsuranceProviderMappingArgs
            {
                Id = _guidGenerator.Create(),
                ExternalInsuranceProviderId = externalDto.ExternalInsuranceProviderId,
                ExternalInsuranceProviderCode = externalDto.ExternalInsuranceProviderCode,
                LisInsuranceCompanyId = lisInsuranceCompanyId
            };

            var mappingResult = await _mappingManager.CreateAsync(mappingArgs, cancellationToken);
            // Here the LIS company exists but has no mapping. The caller receives only the mapping
            // errors, without the new company id.
            if (mappingResult.IsFailed)
            {
                _logger.LogError(
                    "ACL Service: Insurance company created but mapping failed for ExternalInsuranceProviderId {ExternalId}, errors: {Errors}",
                    externalDto.ExternalInsuranceProviderId,
                    string.Join(", ", mappingResult.Errors.Select(e => e.Message)));
                return Result.Fail<CreateInsuranceProviderResultDto>(mappingResult.Errors).ToResultDto();
            }

            _logger.LogInformation(
                "ACL Service: Insurance provider creation completed for ExternalInsuranceProviderId {ExternalId}, LisInsuranceCompanyId {LisId}",
                externalDto.ExternalInsuranceProviderId,
                lisInsuranceCompanyId);

            return Result.Ok(new CreateInsuranceProviderResultDto
            {
                Success = true,
                LisInsuranceCompanyId = lisInsuranceCompanyId
            }).ToResultDto();
        }
        catch (Exception ex)
        {
            // The null-conditional keeps this log call from failing when the exception happened
            // while input was null, for example inside the localizer call.
            _logger.LogError(
                ex,
                "ACL Service: Error creating insurance provider for ExternalInsuranceProviderId {ExternalId}",
                externalDto?.ExternalInsuranceProviderId);
            return Result.Fail<CreateInsuranceProviderResultDto>(ex.Message).ToResultDto();
        }
    }

    /// <summary>
    /// Unlike create, a missing mapping is a failure here, and the lookup's errors are returned
    /// unchanged.
    /// </summary>
    public async Task<ResultDto<UpdateInsuranceProviderResultDto>> UpdateInsuranceProviderAsync(
        ExternalInsuranceProviderDto externalDto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            if (externalDto == null)
                return Result.Fail<UpdateInsuranceProviderResultDto>(_localizer["InsuranceProvider:ExternalInsuranceProviderDtoNull"]).ToResultDto();

            await _adapter.SetupSystemUserContextAsync();

            _logger.LogInformation(
                "ACL Service: Updating insurance provider for ExternalInsuranceProviderId {ExternalId}, code {Code}",
                externalDto.ExternalInsuranceProviderId,
                externalDto.ExternalInsuranceProviderCode);

            // Get existing mapping
            var mappingResult = await _mappingManager.GetByExternalInsuranceProviderIdAsync(externalDto.ExternalInsuranceProviderId, cancellationToken);
            if (mappingResult.IsFailed)
            {
                return Result.Fail<UpdateInsuranceProviderResultDto>(mappingResult.Errors).ToResultDto();
            }

            // The mapping supplies two ids. Its own Id is used for the mapping update, and
            // LisInsuranceCompanyId tells the adapter which company to change.
            var mapping = mappingResult.Value;

            // Call adapter to update
            var updateResult = await _adapter.UpdateInsuranceCompanyAsync(externalDto, mapping.LisInsuranceCompanyId, cancellationToken);
            // If the company update fails, the method returns before the mapping is touched.
            if (updateResult.IsFailed)
            {
                return Result.Fail<UpdateInsuranceProviderResultDto>(updateResult.Errors).ToResultDto();
            }

            // Update mapping
            var updateMappingArgs = new UpdateInsuranceProviderMappingArgs
            {
                ExternalInsuranceProviderCode = externalDto.ExternalInsuranceProviderCode
            };

            var updateMappingResult = await _mappingManager.UpdateAsync(mapping.Id, updateMappingArgs, cancellationToken);
            // A failed mapping update only logs a warning, and the method still reports success
            // because the company itself was updated. The stored external code may then differ
            // from the incoming one.
            if (updateMappingResult.IsFailed)
            {
                _logger.LogWarning(
                    "ACL Service: Insurance company updated but mapping update failed for ExternalInsuranceProviderId {ExternalId}, errors: {Errors}",
                    externalDto.ExternalInsuranceProviderId,
                    string.Join(", ", updateMappingResult.Errors.Select(e => e.Message)));
            }

            _logger.LogInformation(
                "ACL Service: Insurance provider update completed for ExternalInsuranceProviderId {ExternalId}, LisInsuranceCompanyId {LisId}",
                externalDto.ExternalInsuranceProviderId,
                mapping.LisInsuranceCompanyId);

            // The returned id comes from the mapping, so it is the same id that was passed to the
            // adapter.
            return Result.Ok(new UpdateInsuranceProviderResultDto
            {
                Success = true,
                LisInsuranceCompanyId = mapping.LisInsuranceCompanyId
            }).ToResultDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "ACL Service: Error updating insurance provider for ExternalInsuranceProviderId {ExternalId}",
                externalDto?.ExternalInsuranceProviderId);
            // As in create, only the exception message reaches the caller, and the full exception
            // is logged above.
            return Result.Fail<UpdateInsuranceProviderResultDto>(ex.Message).ToResultDto();
        }
    }
}

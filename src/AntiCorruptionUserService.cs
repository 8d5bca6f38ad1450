/*
 * Turns external user requests into LIS user calls and keeps a mapping between external Guid user
 * ids and integer LIS user ids. Every public method first sets up a system user context through
 * the core adapter. It then chains the translator, the LIS user adapter and the mapping managers,
 * stopping at the first failed FluentResults result and returning it through ToResultDto. Create
 * and update translate the incoming DTO, call LIS, write a mapping and translate the final result
 * back. Status and branch updates start from an existing mapping to find the LIS user id, and all
 * but the branch update turn exceptions into failed results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using gardenor.lims;
using GARDENOR.LIS.AntiCorruption.Adapters;
using GARDENOR.LIS.AntiCorruption.Args.UserMapping;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.Managers;
using GARDENOR.LIS.AntiCorruption.Services;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Services;

namespace GARDENOR.LIS.AntiCorruption.Services
{
    /// <summary>
    /// Application service implementation for User Service Anti-Corruption layer.
    /// Orchestrates the flow: User DTOs → ACL Translator → External Provider → UserMapping Manager.
    /// </summary>
    public class AntiCorruptionUserService : ApplicationService, IAntiCorruptionUserService
    {
        private readonly ILogger<AntiCorruptionUserService> _logger;
        /// <summary>
        /// Converts external DTOs into LIS user DTOs before the adapter call, and converts the
        /// final UserResultDto back afterwards.
        /// </summary>
        private readonly Translators.IUserTranslator _userTranslator;
        private readonly ILISUserAdapter _lisUserAdapter;
        /// <summary>
        /// Used here only to set up the system user context at the start of each method.
        /// </summary>
        private readonly ILISCoreAdapter _lisCoreAdapter;
        /// <summary>
        /// Holds the links between external user ids and codes and LIS user ids; create and update
        /// write to it, and status and branch updates read from it.
        /// </summary>
        private readonly IUserMappingManager _userMappingManager;
        /// <summary>
        /// Used only by the branch update, to turn external branch Guids into LIS branch ids.
        /// </summary>
        private readonly IBranchMappingManager _branchMappingManager;

        public AntiCorruptionUserService(
            ILogger<AntiCorruptionUserService> logger,
            Translators.IUserTranslator userTranslator,
            ILISUserAdapter lisUserAdapter,
            IUserMappingManager userMappingManager,
            ILISCoreAdapter lisCoreAdapter, IBranchMappingManager branchMappingManager)
        {
            _logger = logger;
            _userTranslator = userTranslator;
            _lisUserAdapter = lisUserAdapter;
            _userMappingManager = userMappingManager;
            _lisCoreAdapter = lisCoreAdapter;
            _branchMappingManager = branchMappingManager;
        }

        /// <summary>
        /// Getting all GLAB user IDs used to mapping
        /// </summary>
        public async Task<ResultDto<List<int>>> GetAllGlabUserIdsAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // The context is set up before any adapter call, and inside the try block, so a
                // failure here also becomes a failed result.
                await _lisCoreAdapter.SetupSystemUserContextAsync();

                var result = await _lisUserAdapter.GetAllUserIdsAsync(cancellationToken);
                // The adapter's errors are passed on unchanged inside a new failed result of the
                // list type.
                if (result.IsFailed) return Result.Fail<List<int>>(result.Errors).ToResultDto();

                _logger.LogInformation("ACL Service: Retrieved {Count} GLAB user IDs", result.Value.Count);
                return Result.Ok(result.Value).ToResultDto();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ACL Service: Error getting GLAB user IDs");
                // Only the exception message reaches the caller; the full exception goes only to
                // the log.
                return Result.Fail<List<int>>(ex.Message).ToResultDto();
            }
        }

        /// <summary>
        /// Create user with mapping to get external and LIS user relationship
        /// </summary>
        public async Task<ResultDto<UserResultDto>> CreateUserAsync(ExternalCreateUserDto externalCreateDto, CancellationToken cancellationToken = default)
        {
            try
            {
                await _lisCoreAdapter.SetupSystemUserContextAsync();

                _logger.LogInformation("ACL Service: Creating user for ExternalUserId {ExternalUserId}, code {UserCode}",
                    externalCreateDto.ExternalUserId, externalCreateDto.ExternalUserCode);

                // Step 1: Translate External DTO → User DTO for LIS
                var translateResult = await _userTranslator.TranslateUserAsync(externalCreateDto, cancellationToken);
                if (translateResult.IsFailed)
                    return Result.Fail<UserResultDto>(translateResult.Errors).ToResultDto();

                // The translator returns a pair, and a null userDto means the user is already
                // known. In that case resultDto already carries the existing LisUserId and is
                // returned as is, with no LIS call and no new mapping.
                var (resultDto, userDto) = translateResult.Value;
                if (userDto == null)
                {
                    _logger.LogInformation("ACL Service: User already exists for ExternalUserId {ExternalUserId}, LisUserId {LisUserId}",
                        externalCreateDto.ExternalUserId, resultDto.LisUserId);
                    return Result.Ok(resultDto).ToResultDto();
                }

                // Step 2: Send create request to LIS UserProvider
                var createResult = await _lisUserAdapter.CreateUserAsync(userDto, cancellationToken);
                if (createResult.IsFailed)
                    return Result.Fail<UserResultDto>(createResult.Errors).ToResultDto();

                // The integer id that LIS assigned is used both for the mapping and for the final
                // result.
                var lisUserId = createResult.Value;

                // Step 3: Create/Update User Mapping with LisUserId
                var createMappingArgs = new CreateUserMappingArgs
                {
                    Id = GuidGenerator.Create(),
                    ExternalUserId = externalCreateDto.ExternalUserId,
                    ExternalUserCode = externalCreateDto.ExternalUserCode,
                    LisUserId = lisUserId
                };

                // The mapping is keyed by a fresh Guid from the ABP GuidGenerator and links the
                // external id and code to the new LIS id.
                var mappingResult = await _userMappingManager.CreateAsync(createMappingArgs, cancellationToken);
                // A mapping failure fails the call. The LIS user already exists at this point, so
                // the caller learns that its link is missing instead of getting a success.
                if (mappingResult.IsFailed)
                {
                    // The error messages are joined with ", ", so the errors "A" and "B" are
                    // logged as "A, B".
                    _logger.LogError("ACL Service: User created but mapping failed for ExternalUserId {ExternalUserId}, errors: {Errors}",
                        externalCreateDto.ExternalUserId, string.Join(", ", mappingResult.Errors.Select(e => e.Message)));
                    // User was created but mapping failed - this is a critical issue
                    return Result.Fail<UserResultDto>(mappingResult.Errors).ToResultDto();
                }

                // Step 4: Create Final Result
                var finalResultDto = new UserResultDto
                {
                    ExternalUserId = externalCreateDto.ExternalUserId,
                    ExternalUserCode = externalCreateDto.ExternalUserCode,
                    LisUserId = lisUserId
                };

                // Step 5: Translate User final result → External Update Result
                var resultTranslation = await _userTranslator.TranslateUserResultAsync(finalResultDto, userDto, cancellationToken);
                // Reaching this check means the LIS user and its mapping already exist,
                // so a failure returned here leaves them in place.
                if (resultTranslation.IsFailed)
                    return Result.Fail<UserResultDto>(resultTranslation.Errors).ToResultDto();

                _logger.LogInformation("ACL Service: User creation completed for ExternalUserId {ExternalUserId}, LisUserId {LisUserId}",
                    externalCreateDto.ExternalUserId, lisUserId);
                // The translator's value is returned, not finalResultDto, so whatever the
                // translator sets on the result is what the caller receives.
                return Result.Ok(resultTranslation.Value).ToResultDto();
            }
            catch (Exception ex)
            {
                // An exception thrown after the LIS call, such as one from the mapping write,
                // still leaves the LIS user in place.
                _logger.LogError(ex, "ACL Service: Error creating user for ExternalUserId {ExternalUserId}", externalCreateDto.ExternalUserId);
                return Result.Fail<UserResultDto>(ex.Message).ToResultDto();
            }
        }

        /// <summary>
        /// Update user with mapping to get external and LIS user relationship
        /// </summary>
        public async Task<ResultDto<UserResultDto>> UpdateUserAsync(ExternalUpdateUserDto externalUpdateDto, CancellationToken cancellationToken = default)
        {
            try
            {
                // The update follows the same order as create: set up the context, translate, call
                // LIS, handle the mapping, then translate the result.
                await _lisCoreAdapter.SetupSystemUserContextAsync();

                _logger.LogInformation("ACL Service: Updating user for ExternalUserId {ExternalUserId}", externalUpdateDto.ExternalUserId);

                // Step 1: Translate External Update DTO → User DTO for LIS
                var translateResult = await _userTranslator.TranslateUpdateUserAsync(externalUpdateDto, cancellationToken);
                if (translateResult.IsFailed)
                    return Result.Fail<UserResultDto>(translateResult.Errors).ToResultDto();

                // The translated DTO's UserId is used as the LIS user id for the mapping and the
                // result, so the translator must already have resolved it.
                var userDto = translateResult.Value;

                // Step 2: Send update request to LIS UserProvider
                var updateResult = await _lisUserAdapter.UpdateUserAsync(userDto, cancellationToken);
                if (updateResult.IsFailed)
                    return Result.Fail<UserResultDto>(updateResult.Errors).ToResultDto();

                // The mapping is looked up only after LIS has accepted the update. Any failed
                // lookup, not just a missing mapping, leads into the create branch below.
                var existingMappingResult = await _userMappingManager.GetByExternalUserIdAsync(externalUpdateDto.ExternalUserId, cancellationToken);
                
                // Step 3: Handle User Mapping - Create if doesn't exist, update if it does
                if (existingMappingResult.IsFailed)
                {
                    // Mapping doesn't exist, create it
                    _logger.LogInformation("ACL Service: Creating new user mapping for ExternalUserId {ExternalUserId}", externalUpdateDto.ExternalUserId);

                    // When the lookup succeeds, nothing in this method writes to the mapping, and
                    // the flow goes straight to building the final result.
                    var createMappingArgs = new CreateUserMappingArgs
                    {
                        Id = GuidGenerator.Create(),
                        ExternalUserId = externalUpdateDto.ExternalUserId,
                        ExternalUserCode = externalUpdateDto.ExternalUserCode,
                        LisUserId = translateResult.Value.UserId
                    };

                    var createMappingResult = await _userMappingManager.CreateAsync(createMappingArgs, cancellationToken);
                    // The LIS user is already updated at this point, so a failure here returns an
                    // error while leaving that update in place.
                    if (createMappingResult.IsFailed)
                    {
                        _logger.LogWarning("ACL Service: User updated but mapping creation failed for ExternalUserId {ExternalUserId}, errors: {Errors}",
                            externalUpdateDto.ExternalUserId, string.Join(", ", createMappingResult.Errors.Select(e => e.Message)));
                        // Mapping creation failed, return error
                        return Result.Fail<UserResultDto>(createMappingResult.Errors).ToResultDto();
                    }
                }

                // Step 3: Create Final Result
                var finalResultDto = new UserResultDto
                {
                    ExternalUserId = externalUpdateDto.ExternalUserId,
                    ExternalUserCode = externalUpdateDto.ExternalUserCode,
                    LisUserId = translateResult.Value.UserId
                };

                // Step 5: Translate User final result → External Update Result
                var resultTranslation = await _userTranslator.TranslateUpdateUserResultAsync(finalResultDto, userDto, cancellationToken);
                // A failure here also comes after the LIS update and any mapping write have been
                // done.
                if (resultTranslation.IsFailed)
                    return Result.Fail<UserResultDto>(resultTranslation.Errors).ToResultDto();

                _logger.LogInformation("ACL Service: User update completed for ExternalUserId {ExternalUserId}, LisUserId {LisUserId}",
                    externalUpdateDto.ExternalUserId, translateResult.Value.UserId);
                // As in create, the translator's output is what the caller receives.
                return Result.Ok(resultTranslation.Value).ToResultDto();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ACL Service: Error updating user for ExternalUserId {ExternalUserId}", externalUpdateDto.ExternalUserId);
                return Result.Fail<UserResultDto>(ex.Message).ToResultDto();
            }
        }
        
        /// <summary>
        /// Update user status 
        /// </summary>
        public async Task<ResultDto> UpdateStatusAsync(Guid externalUserId, bool status, CancellationToken cancellationToken = default)
        {
            try
            {
                await _lisCoreAdapter.SetupSystemUserContextAsync();

                // The LIS user id comes only from the mapping, so an unmapped external id fails
                // here without any LIS call.
                var existingMappingResult = await _userMappingManager.GetByExternalUserIdAsync(externalUserId, cancellationToken);
                if(existingMappingResult.IsFailed) return Result.Fail(existingMappingResult.Errors).ToResultDto();

                // The null-forgiving operator relies on a successful lookup always carrying a
                // non-null mapping.
                var updateResult = await _lisUserAdapter.UpdateStatusAsync(existingMappingResult.Value!.LisUserId, status, cancellationToken);
                if(updateResult.IsFailed) return Result.Fail(updateResult.Errors).ToResultDto();
                
                return Result.Ok().ToResultDto();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ACL Service: Error getting GLAB user IDs");
                // As elsewhere, only the exception message goes back to the caller.
                return Result.Fail(ex.Message).ToResultDto();
            }
        }

        /// <summary>
        /// Replaces the external branch ids with LIS branch ids and sends them for the mapped LIS
        /// user. There is no try/catch, so exceptions from the context setup, the managers or the
        /// adapter reach the caller unchanged.
        /// </summary>
        public async Task<ResultDto> UpdateBranchToGlabUserAsync(UpdateBranchToGlabUser input, 
            CancellationToken cancellationToken = default)
        {
            await _lisCoreAdapter.SetupSystemUserContextAsync();

            var existingUser = await _userMappingManager.GetByExternalUserIdAsync(input.ExternalUserId, cancellationToken);
            // Failures are wrapped as typed results and then turned into a plain ResultDto, just
            // as the untyped failures are in the status update.
            if (existingUser.IsFailed) return Result.Fail<ReasonDto>(existingUser.Errors).ToResultDto();
            
            // The LIS branch ids are collected in the same order as input.BranchIds. An empty
            // BranchIds sends an empty list to the adapter.
            var lisBranchesIds = new List<int>();
            foreach (Guid externalId in input.BranchIds)
            {
                // Branches are resolved one at a time. With three branch Guids where the second is
                // unmapped, the method returns that failure after two lookups and never calls LIS,
                // so no partial list is sent.
                var existingBranch = await _branchMappingManager.GetByExternalBranchIdAsync(externalId, cancellationToken);
                if (existingBranch.IsFailed) return Result.Fail<ReasonDto>(existingBranch.Errors).ToResultDto();
                lisBranchesIds.Add(existingBranch.Value.LisBranchId);
            }
            
            // The user's LIS id and the complete list of LIS branch ids go to the adapter in a
            // single call.
            var updateResult = await _lisUserAdapter.UpdateBranchAsync(existingUser.Value.LisUserId, lisBranchesIds, cancellationToken);
            
            if (updateResult.IsFailed) return Result.Fail<ReasonDto>(updateResult.Errors).ToResultDto();
            
            // Success carries no data; the caller only learns that every lookup and the adapter
            // call succeeded.
            return Result.Ok().ToResultDto();
        }
    }
}

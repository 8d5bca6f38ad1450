/*
 * Translates external users into LIS user DTOs, checking the user mapping by external id first. On
 * create, a mapping hit returns a finished result with the mapped LIS user id and no DTO. A miss
 * returns an empty result plus a DTO with UserId 0 for the LIS call. Update resolves the LIS user
 * through the mapping, or else by user name. Both result methods copy the DTO's UserId into the
 * result.
 */
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Translators;

/// <summary>A LIS user's user name is the external user code.</summary>
public class UserTranslator : IUserTranslator, ITransientDependency
{
    private readonly IUserMappingManager _userMappingManager;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public UserTranslator(IUserMappingManager userMappingManager, IUnitOfWork unitOfWork, IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _userMappingManager = userMappingManager;
        _unitOfWork = unitOfWork;
        _localizer = localizer;
    }

    public async Task<Result<(UserResultDto Result, UserDTO? User)>> TranslateUserAsync(ExternalCreateUserDto externalDto, CancellationToken cancellationToken = default)
    {
        var mapping = await _userMappingManager.GetByExternalUserIdAsync(externalDto.ExternalUserId, cancellationToken);
        if (mapping.IsSuccess)
        {
            // The external id and code are echoed back next to the mapped LIS user id.
            var existing = new UserResultDto { ExternalUserId = externalDto.ExternalUserId, ExternalUserCode = externalDto.ExternalUserCode, LisUserId = mapping.Value.LisUserId };
            return Result.Ok<(UserResultDto, UserDTO?)>((existing, null));
        }

        // This empty result later receives only LisUserId, so its external id and code stay unset,
        // unlike in the mapped case.
        return Result.Ok<(UserResultDto, UserDTO?)>((new UserResultDto(), ToUserDto(externalDto, 0)));
    }

    /// <summary>Finds the LIS user through the mapping, else by its user name.</summary>
    public async Task<Result<UserDTO>> TranslateUpdateUserAsync(ExternalUpdateUserDto externalDto, CancellationToken cancellationToken = default)
    {
        var mapping = await _userMappingManager.GetByExternalUserIdAsync(externalDto.ExternalUserId, cancellationToken);
        // Any mapping failure falls back to a LIS user whose UserName equals the external user
        // code. When neither lookup matches, userId stays null.
        var userId = mapping.IsSuccess
            ? mapping.Value.LisUserId
            : _unitOfWork.Users.FirstOrDefault(u => u.UserName == externalDto.ExternalUserCode)?.Id;

        // ToUserDto takes an ExternalCreateUserDto, so ExternalUpdateUserDto must be assignable to
        // it for this call to compile.
        return userId is null
            ? Result.Fail<UserDTO>(_localizer["User:UserNotFound", externalDto.ExternalUserCode])
            : Result.Ok(ToUserDto(externalDto, userId.Value));
    }

    /// <summary>
    /// Create and update fill the result the same way: only LisUserId is set.
    /// </summary>
    public Task<Result<UserResultDto>> TranslateUserResultAsync(UserResultDto resultDto, UserDTO userDto, CancellationToken cancellationToken = default) =>
        TranslateUpdateUserResultAsync(resultDto, userDto, cancellationToken);

    public Task<Result<UserResultDto>> TranslateUpdateUserResultAsync(UserResultDto resultDto, UserDTO userDto, CancellationToken cancellationToken = default)
    {
        resultDto.LisUserId = userDto.UserId;
        return Task.FromResult(Result.Ok(resultDto));
    }

    /// <summary>
    /// The external user code becomes the LIS user name, which is what the update fallback matches
    /// on.
    /// </summary>
    private static UserDTO ToUserDto(ExternalCreateUserDto externalDto, int userId) =>
        new() { UserId = userId, UserName = externalDto.ExternalUserCode, Name = externalDto.Name };
}

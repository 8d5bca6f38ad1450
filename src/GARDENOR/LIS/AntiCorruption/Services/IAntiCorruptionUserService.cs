/*
 * Declares the application operations for users from the external system: listing user ids,
 * creating and updating from separate DTOs, switching status and updating a user's branch.
 */
using GARDENOR.LIS.AntiCorruption.DTOs;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IAntiCorruptionUserService : IApplicationService
{
    Task<ResultDto<List<int>>> GetAllGlabUserIdsAsync(CancellationToken cancellationToken = default);

    Task<ResultDto<UserResultDto>> CreateUserAsync(ExternalCreateUserDto externalCreateDto, CancellationToken cancellationToken = default);

    Task<ResultDto<UserResultDto>> UpdateUserAsync(ExternalUpdateUserDto externalUpdateDto, CancellationToken cancellationToken = default);

    /// <summary>
    /// The user is named by the external Guid and the new status is a plain bool.
    /// </summary>
    Task<ResultDto> UpdateStatusAsync(Guid externalUserId, bool status, CancellationToken cancellationToken = default);

    Task<ResultDto> UpdateBranchToGlabUserAsync(UpdateBranchToGlabUser input, CancellationToken cancellationToken = default);
}

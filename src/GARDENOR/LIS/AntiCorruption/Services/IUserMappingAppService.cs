/*
 * Declares the application-service contract for user mappings, which link an external user (Guid
 * id or code) to a LIS user (int id). Each call returns a ResultDto and takes an optional
 * cancellation token. Unlike the patient contract, it can also delete a mapping by the mapping's
 * own id. Creation takes an external-side DTO and reports success as a bool.
 */
using GARDENOR.LIS.AntiCorruption.DTOs.UserMapping;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IUserMappingAppService : IApplicationService
{
    Task<ResultDto<UserMappingDto>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<ResultDto<List<Guid>>> GetMappedExternalUserIdsAsync(CancellationToken cancellationToken = default);

    Task<ResultDto<UserMappingDto>> GetByExternalUserIdAsync(Guid externalUserId, CancellationToken cancellationToken = default);

    Task<ResultDto<UserMappingDto>> GetByExternalUserCodeAsync(string externalUserCode, CancellationToken cancellationToken = default);

    Task<ResultDto<UserMappingDto>> GetByLisUserIdAsync(int lisUserId, CancellationToken cancellationToken = default);

    Task<ResultDto<bool>> CreateUserMappingAsync(ExternalCreateUserMappingDto createUserMappingDto, CancellationToken cancellationToken = default);

    Task<ResultDto<bool>> DeleteUserMappingAsync(Guid id, CancellationToken cancellationToken = default);
}

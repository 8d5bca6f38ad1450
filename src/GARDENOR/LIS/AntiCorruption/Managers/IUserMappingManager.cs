/*
 * Declares access to mappings between an external user and a LIS user, with creation and deletion
 * but no update; UserMappingManager implements it, taking GetAsync, GetQueryableAsync and
 * DeleteAsync from MappingManagerBase.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.UserMapping;
using GARDENOR.LIS.AntiCorruption.Entities;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public interface IUserMappingManager
{
    Task<Result<UserMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<Result<UserMappingEntity>> GetByExternalUserIdAsync(Guid externalUserId, CancellationToken cancellationToken = default);

    Task<Result<UserMappingEntity>> GetByExternalUserCodeAsync(string externalUserCode, CancellationToken cancellationToken = default);

    Task<Result<UserMappingEntity>> GetByLisUserIdAsync(int lisUserId, CancellationToken cancellationToken = default);

    Task<IQueryable<UserMappingEntity>> GetQueryableAsync();

    Task<Result<UserMappingEntity>> CreateAsync(CreateUserMappingArgs args, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the mapping's own id; a missing id yields the not-found failure and removes nothing.
    /// </summary>
    Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}

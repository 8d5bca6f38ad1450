/*
 * Adapts MappingManagerBase to user mappings linking an external user Guid and code to a LIS user
 * id. It offers lookups and creation only; deletion and lookup by mapping id come unchanged from
 * the base, and there is no update path.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.UserMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public class UserMappingManager : MappingManagerBase<UserMappingEntity>, IUserMappingManager, ITransientDependency
{
    public UserMappingManager(AntiCorruptionDbContext dbContext, IStringLocalizer<AntiCorruptionResource> localizer)
        : base(dbContext, localizer, "UserMapping:UserMappingNotFound", "UserMapping:UserMappingAlreadyExists")
    {
    }

    public Task<Result<UserMappingEntity>> GetByExternalUserIdAsync(Guid externalUserId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalUserId == externalUserId, externalUserId, cancellationToken);

    /// <summary>
    /// A miss names the code searched for in the failure message.
    /// </summary>
    public Task<Result<UserMappingEntity>> GetByExternalUserCodeAsync(string externalUserCode, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.ExternalUserCode == externalUserCode, externalUserCode, cancellationToken);

    public Task<Result<UserMappingEntity>> GetByLisUserIdAsync(int lisUserId, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.LisUserId == lisUserId, lisUserId, cancellationToken);

    /// <summary>
    /// Fails with the UserMappingAlreadyExists message, naming the external Guid, when a mapping
    /// with that ExternalUserId exists; a reused code or LIS user id is not rejected.
    /// </summary>
    public Task<Result<UserMappingEntity>> CreateAsync(CreateUserMappingArgs args, CancellationToken cancellationToken = default) =>
        InsertAsync(
            new UserMappingEntity(args.Id)
            {
                ExternalUserId = args.ExternalUserId,
                ExternalUserCode = args.ExternalUserCode,
                LisUserId = args.LisUserId,
            },
            x => x.ExternalUserId == args.ExternalUserId,
            args.ExternalUserId,
            cancellationToken);
}

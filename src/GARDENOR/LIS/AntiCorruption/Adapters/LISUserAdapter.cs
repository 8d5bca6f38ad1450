/*
 * Lists, creates and updates LIS users. Each update finds the user through Change, which fails
 * with a localized message when the id is unknown and otherwise applies the given edit to the user
 * in place.
 */
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.Entities;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

public class LISUserAdapter : LISAdapterBase, ILISUserAdapter, ITransientDependency
{
    public LISUserAdapter(IUnitOfWork unitOfWork, IStringLocalizer<AntiCorruptionResource> localizer) : base(unitOfWork, localizer)
    {
    }

    public Task<Result<List<int>>> GetAllUserIdsAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(Result.Ok(UnitOfWork.Users.Select(u => u.Id).ToList()));

    /// <summary>Adds the user and writes its new id back into the DTO.</summary>
    public Task<Result<int>> CreateUserAsync(UserDTO userDto, CancellationToken cancellationToken = default)
    {
        userDto.UserId = UnitOfWork.NewId<User>();
        UnitOfWork.Users.Add(new User { Id = userDto.UserId, UserName = userDto.UserName, Name = userDto.Name });
        return Task.FromResult(Result.Ok(userDto.UserId));
    }

    /// <summary>
    /// Both the user name and the display name are overwritten.
    /// </summary>
    public Task<Result> UpdateUserAsync(UserDTO userDto, CancellationToken cancellationToken = default) =>
        Change(userDto.UserId, u =>
        {
            u.UserName = userDto.UserName;
            u.Name = userDto.Name;
        });

    /// <summary>
    /// Only the active flag changes.
    /// </summary>
    public Task<Result> UpdateStatusAsync(int lisUserId, bool isActive, CancellationToken cancellationToken = default) =>
        Change(lisUserId, u => u.IsActive = isActive);

    /// <summary>
    /// The branch list is replaced by a copy of the given ids, so later changes to the caller's
    /// list do not reach the user; an empty list clears it.
    /// </summary>
    public Task<Result> UpdateBranchAsync(int lisUserId, List<int> lisBranchIds, CancellationToken cancellationToken = default) =>
        Change(lisUserId, u => u.BranchIds = lisBranchIds.ToList());

    private Task<Result> Change(int lisUserId, Action<User> change)
    {
        var user = UnitOfWork.Users.FirstOrDefault(u => u.Id == lisUserId);
        if (user is null)
            return Task.FromResult(Result.Fail(Localizer["User:UserNotFound", lisUserId]));

        change(user);
        return Task.FromResult(Result.Ok());
    }
}

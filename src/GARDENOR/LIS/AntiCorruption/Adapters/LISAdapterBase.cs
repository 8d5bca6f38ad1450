using CureMedLISv2.Data.EntityService;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

/// <summary>Shared ground of the LIS adapters: the LIS unit of work, the localizer and the system user context.</summary>
public abstract class LISAdapterBase
{
    protected LISAdapterBase(IUnitOfWork unitOfWork, IStringLocalizer<AntiCorruptionResource> localizer)
    {
        UnitOfWork = unitOfWork;
        Localizer = localizer;
    }

    protected IUnitOfWork UnitOfWork { get; }

    protected IStringLocalizer<AntiCorruptionResource> Localizer { get; }

    /// <summary>Makes the LIS system user the current one, so the writes that follow are recorded under it.</summary>
    public Task SetupSystemUserContextAsync()
    {
        UnitOfWork.CurrentUserId = UnitOfWork.Users.First(u => u.UserName == InMemoryUnitOfWork.SystemUserName).Id;
        return Task.CompletedTask;
    }
}

/*
 * Writes hospital branches to the LIS and keeps the comma-separated branch lists stored on price
 * plans in step with a chosen set of plans. Every change is made in place on the unit of work's
 * collections and entities, and each call completes synchronously.
 */
using CureMedLISv2.Data.Entities;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using ElmeRenLISv2.Common.DTO;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

public class LISBranchAdapter : LISAdapterBase, ILISBranchAdapter, ITransientDependency
{
    public LISBranchAdapter(IUnitOfWork unitOfWork, IStringLocalizer<AntiCorruptionResource> localizer) : base(unitOfWork, localizer)
    {
    }

    public Task<Result<int>> CreateBranchAsync(HospitalBranchDTO branchDto, CancellationToken cancellationToken = default)
    {
        // Insurer and plan are copied exactly as given, without the keep-the-old-value fallback
        // that UpdateBranchAsync applies.
        var branch = new HospitalBranch
        {
            Id = UnitOfWork.NewId<HospitalBranch>(),
            Name = branchDto.Name,
            Code = branchDto.Code,
            InsuranceCompanyId = branchDto.InsuranceCompanyId,
            PricePlanId = branchDto.PricePlanId
        };
        UnitOfWork.HospitalBranches.Add(branch);
        return Task.FromResult(Result.Ok(branch.Id));
    }

    /// <summary>Updates name and code; an insurer or plan left null by the caller keeps the LIS value.</summary>
    public Task<Result> UpdateBranchAsync(HospitalBranchDTO branchDto, CancellationToken cancellationToken = default)
    {
        var branch = UnitOfWork.HospitalBranches.FirstOrDefault(b => b.Id == branchDto.HospitalBranchId);
        if (branch == null)
            return Task.FromResult(Result.Fail(Localizer["Branch:BranchNotFound", branchDto.HospitalBranchId]));

        // Name and code are always overwritten, even with empty values.
        branch.Name = branchDto.Name;
        branch.Code = branchDto.Code;
        branch.InsuranceCompanyId = branchDto.InsuranceCompanyId ?? branch.InsuranceCompanyId;
        branch.PricePlanId = branchDto.PricePlanId ?? branch.PricePlanId;
        return Task.FromResult(Result.Ok());
    }

    /// <summary>Makes the price plans whose HospitalBranchIds list the branch exactly the given ones.</summary>
    public Task<Result<(int Linked, int Unlinked)>> SyncBranchPricePlansAsync(int lisBranchId, List<int> lisPricePlanIds, CancellationToken cancellationToken = default)
    {
        // Plan lists hold ids as text, so the branch id is compared in its string form.
        var branchId = lisBranchId.ToString();
        int linked = 0, unlinked = 0;
        foreach (var plan in UnitOfWork.PricePlans)
        {
            // Trimming lets a stored value such as "3, 5" match "5"; only plans that change are
            // written back, and they are joined without spaces.
            var branchIds = plan.HospitalBranchIds.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            var wanted = lisPricePlanIds.Contains(plan.Id);
            // Plans already in the wanted state are skipped and neither counted nor rewritten; ids
            // in lisPricePlanIds that match no plan are ignored, because only existing plans are
            // walked.
            if (wanted == branchIds.Contains(branchId))
                continue;

            if (wanted)
            {
                branchIds.Add(branchId);
                linked++;
            }
            else
            {
                // Example: plan text "3,5" with branch 5 not wanted gives the list ["3"] and the
                // plan text "3", and unlinked becomes 1.
                branchIds.Remove(branchId);
                unlinked++;
            }

            plan.HospitalBranchIds = string.Join(",", branchIds);
        }

        return Task.FromResult(Result.Ok((linked, unlinked)));
    }
}

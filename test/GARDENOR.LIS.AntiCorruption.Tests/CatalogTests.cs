/*
 * Drives the catalog adapters through the booted host: each test creates insurers, branches,
 * coverage plans and services under fresh Guids, then checks the rows left in the in-memory LIS
 * tables and the stored external-to-LIS mappings. The create helpers unwrap .Value without
 * checking IsSuccess and return only the new LIS id, so a test that needs a row creates it first.
 * Row counts include the default price plan the LIS starts with, and each added service also gets
 * a zero-priced row in that plan, which is why several assertions filter by plan.
 */
using gardenor.lims;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.DTOs.CoveragePlanMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.InsuranceProviderMapping;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using GARDENOR.LIS.AntiCorruption.Services;
using Microsoft.Extensions.Localization;

namespace GARDENOR.LIS.AntiCorruption.Tests;

public class CatalogTests : AntiCorruptionTestBase
{
    /// <summary>
    /// Each property resolves again from the test's one scope on every use, so all calls in a test
    /// reach the same single LIS.
    /// </summary>
    private IAntiCorruptionInsuranceProviderService Providers => Get<IAntiCorruptionInsuranceProviderService>();
    private IAntiCorruptionCoveragePlanService Plans => Get<IAntiCorruptionCoveragePlanService>();
    private IAntiCorruptionBranchService Branches => Get<IAntiCorruptionBranchService>();
    private IAntiCorruptionServiceService Services => Get<IAntiCorruptionServiceService>();
    private IExternalServiceMappingAppService ServiceMappings => Get<IExternalServiceMappingAppService>();

    /// <summary>
    /// Expected error texts come from the localizer by key, so assertions compare against the
    /// current localized message rather than a literal.
    /// </summary>
    private string L(string key) => Get<IStringLocalizer<AntiCorruptionResource>>()[key];

    private async Task<int> CreateProviderAsync(Guid id) =>
        (await Providers.CreateInsuranceProviderAsync(
            new ExternalInsuranceProviderDto { ExternalInsuranceProviderId = id, ExternalInsuranceProviderCode = "P", Name = "Provider" })).Value.LisInsuranceCompanyId;

    private async Task<int> CreateBranchAsync(Guid id) =>
        (await Branches.CreateAsync(new ExternalBranchDto { ExternalBranchId = id, ExternalBranchCode = "B", Name = "Branch" })).Value.LisBranchId;

    /// <summary>
    /// There is no ExternalInsuranceProviderId here, so the plan's insurer has to come from the
    /// positive LisInsuranceCompanyId 9. The tests expect this to succeed even though no company 9
    /// exists in the LIS.
    /// </summary>
    private async Task<int> CreatePlanAsync(Guid id) =>
        (await Plans.CreateCoveragePlanAsync(new ExternalCoveragePlanDto { ExternalCoveragePlanId = id, Name = "Plan", LisInsuranceCompanyId = 9 })).Value.LisPricePlanId;

    private async Task<int> AddServiceAsync(Guid id, string code = "S") =>
        (await Services.AddServiceAsync(new AddExternalServiceDto { ServiceId = id, ServiceName = "Service", ServiceHisCode = code })).Value.LisAnalysisId;

    /// <summary>
    /// Patient and coverage price are set to the same value, so one number checks both columns.
    /// </summary>
    private static ExternalCoveragePlanServiceDto Item(Guid plan, Guid service, decimal price = 0) =>
        new() { ExternalCoveragePlanId = plan, ExternalServiceId = service, PatientPrice = price, CoveragePrice = price };

    [Fact]
    public async Task Create_insurance_provider_adds_company_and_mapping_once()
    {
        var id = Guid.NewGuid();

        var lisId = await CreateProviderAsync(id);
        // A second create with the same external id is expected to hand back the first LIS id
        // rather than add a company, so InsuranceCompanies stays at one row.
        var again = await CreateProviderAsync(id);
        // The null DTO is expected to come back as a failed result carrying exactly one localized
        // error, not as a thrown exception.
        var nullInput = await Providers.CreateInsuranceProviderAsync(null!);

        Assert.Equal(lisId, again);
        Assert.Equal("Provider", Assert.Single(Lis.InsuranceCompanies).Name);
        Assert.Equal(lisId, (await Get<IInsuranceProviderMappingManager>().GetByExternalInsuranceProviderIdAsync(id)).Value.LisInsuranceCompanyId);
        Assert.Equal(L("InsuranceProvider:ExternalInsuranceProviderDtoNull"), Assert.Single(nullInput.Errors).Message);
    }

    [Fact]
    public async Task Update_insurance_provider_changes_company_and_mapping_code()
    {
        var id = Guid.NewGuid();
        await CreateProviderAsync(id);

        var updated = await Providers.UpdateInsuranceProviderAsync(new ExternalInsuranceProviderDto { ExternalInsuranceProviderId = id, ExternalInsuranceProviderCode = "P2", Name = "Renamed" });
        // This external id was never created, so it has no mapping and the update is expected to
        // fail. The assertion below shows it also left the existing company's new name and code in
        // place.
        var unmapped = await Providers.UpdateInsuranceProviderAsync(new ExternalInsuranceProviderDto { ExternalInsuranceProviderId = Guid.NewGuid() });

        Assert.True(updated.IsSuccess);
        Assert.Equal(("Renamed", "P2"), (Lis.InsuranceCompanies[0].Name, Lis.InsuranceCompanies[0].Code));
        Assert.Equal("P2", (await Get<IInsuranceProviderMappingManager>().GetByExternalInsuranceProviderIdAsync(id)).Value.ExternalInsuranceProviderCode);
        Assert.True(unmapped.IsFailed);
    }

    [Fact]
    public async Task Create_coverage_plan_joins_mapped_branches_and_is_idempotent()
    {
        Guid a = Guid.NewGuid(), b = Guid.NewGuid();
        int lisA = await CreateBranchAsync(a), lisB = await CreateBranchAsync(b);
        // The list holds a, b, a again and an unknown id. The plan is expected to keep each mapped
        // branch once in first-seen order, joined by a comma with no spaces (for example "1,2"),
        // and to drop the unknown id.
        var dto = new ExternalCoveragePlanDto { ExternalCoveragePlanId = Guid.NewGuid(), LisInsuranceCompanyId = 3, AllowedBranches = [a, b, a, Guid.NewGuid()] };

        var created = await Plans.CreateCoveragePlanAsync(dto);
        var again = await Plans.CreateCoveragePlanAsync(dto);

        var plan = Lis.PricePlans.Single(p => p.Id == created.Value.LisPricePlanId);
        Assert.Equal((3, $"{lisA},{lisB}"), (plan.InsuranceCompanyId, plan.HospitalBranchIds));
        Assert.Equal(created.Value.LisPricePlanId, again.Value.LisPricePlanId);
        // The two plans are the seeded default plan and the one created above, so the repeated
        // create added no row.
        Assert.Equal(2, Lis.PricePlans.Count);
    }

    [Fact]
    public async Task Update_coverage_plan_rewrites_the_price_plan()
    {
        var id = Guid.NewGuid();
        var lisId = await CreatePlanAsync(id);

        var updated = await Plans.UpdateCoveragePlanAsync(
            new ExternalCoveragePlanDto { ExternalCoveragePlanId = id, ExternalCoveragePlanCode = "C2", Name = "Renamed", LisInsuranceCompanyId = 4 });

        var plan = Lis.PricePlans.Single(p => p.Id == lisId);
        Assert.Equal((lisId, "Renamed", "C2", 4), (updated.Value.LisPricePlanId, plan.Name, plan.Code, plan.InsuranceCompanyId));
    }

    [Fact]
    public async Task Coverage_plan_insurer_comes_from_provider_mapping_then_positive_lis_id()
    {
        var providerId = Guid.NewGuid();
        var insurer = await CreateProviderAsync(providerId);

        Task<ResultDto<CreateCoveragePlanResultDto>> Create(Guid? provider, int lisId) =>
            Plans.CreateCoveragePlanAsync(new ExternalCoveragePlanDto { ExternalCoveragePlanId = Guid.NewGuid(), ExternalInsuranceProviderId = provider, LisInsuranceCompanyId = lisId });

        // A mapped provider is expected to win over the LIS id 77. An unmapped provider fails even
        // though 77 is positive, so there is no fallback once a provider is named. No provider
        // with id 0 fails with the not-resolved message.
        var mapped = await Create(providerId, 77);
        var unmappedProvider = await Create(Guid.NewGuid(), 77);
        var zero = await Create(null, 0);

        Assert.Equal(insurer, Lis.PricePlans.Single(p => p.Id == mapped.Value.LisPricePlanId).InsuranceCompanyId);
        Assert.True(unmappedProvider.IsFailed);
        Assert.Equal(L("CoveragePlan:InsuranceCompanyNotResolved"), Assert.Single(zero.Errors).Message);
        // Only the default plan and the mapped create remain, so neither failed create wrote a
        // plan.
        Assert.Equal(2, Lis.PricePlans.Count);
    }

    [Fact]
    public async Task Sync_coverage_plan_services_deletes_upserts_and_reconciles()
    {
        var planId = Guid.NewGuid();
        var lisPlan = await CreatePlanAsync(planId);
        Guid s1 = Guid.NewGuid(), s2 = Guid.NewGuid(), s3 = Guid.NewGuid();
        await AddServiceAsync(s1, "1");
        var a2 = await AddServiceAsync(s2, "2");
        await AddServiceAsync(s3, "3");
        await Plans.SyncCoveragePlanServicesAsync(new SyncCoveragePlanServicesDto
        {
            Upserts = [Item(planId, s1), Item(planId, s2), Item(planId, s3)]
        });

        // Worked counts: deleting s1 counts as one deletion and deleting an unknown service as one
        // skip. Upserting s2 at price 5 over its earlier 0 counts as one update. Reconciling the
        // plan then removes s3, because this call did not upsert it, which makes two deletions and
        // no additions. The plan is listed twice, yet the expected deletions still total two.
        var result = await Plans.SyncCoveragePlanServicesAsync(new SyncCoveragePlanServicesDto
        {
            Deletes = [Item(planId, s1), Item(planId, Guid.NewGuid())],
            Upserts = [Item(planId, s2, 5)],
            ReconcileCoveragePlanIds = [planId, planId]
        });

        var r = result.Value;
        Assert.Equal((0, 1, 2, 1), (r.AddedCount, r.UpdatedCount, r.DeletedCount, r.SkippedCount));
        // The filter on lisPlan leaves out the zero rows each added service got in the default
        // plan.
        var row = Assert.Single(Lis.AnalysisPricePlans, x => x.PricePlanId == lisPlan);
        Assert.Equal((a2, 5m, 5m), (row.AnalysisId, row.PatientPrice, row.CoveragePrice));
    }

    [Fact]
    public async Task Reconcile_is_skipped_for_a_plan_with_an_unresolved_upsert()
    {
        var planId = Guid.NewGuid();
        var lisPlan = await CreatePlanAsync(planId);
        var s1 = Guid.NewGuid();
        await AddServiceAsync(s1);
        await Plans.SyncCoveragePlanServicesAsync(new SyncCoveragePlanServicesDto { Upserts = [Item(planId, s1)] });

        // The upsert names an unmapped service, so it is counted as skipped. Reconciling this plan
        // is then expected to be skipped as well, which leaves the s1 row in place with zero
        // deletions.
        var result = await Plans.SyncCoveragePlanServicesAsync(new SyncCoveragePlanServicesDto
        {
            Upserts = [Item(planId, Guid.NewGuid())],
            ReconcileCoveragePlanIds = [planId]
        });

        Assert.Equal((0, 1), (result.Value.DeletedCount, result.Value.SkippedCount));
        Assert.Single(Lis.AnalysisPricePlans, x => x.PricePlanId == lisPlan);
    }

    [Fact]
    public async Task Create_branch_applies_default_insurer_and_plan_and_is_idempotent()
    {
        Guid providerId = Guid.NewGuid(), planId = Guid.NewGuid(), branchId = Guid.NewGuid();
        var insurer = await CreateProviderAsync(providerId);
        var lisPlan = await CreatePlanAsync(planId);
        // The branch names both a mapped provider and a mapped plan. Their LIS ids are expected to
        // become the new hospital branch's insurer and default price plan.
        var dto = new ExternalBranchDto { ExternalBranchId = branchId, ExternalBranchCode = "B1", Name = "North", ExternalInsuranceProviderId = providerId, ExternalCoveragePlanId = planId };

        var created = await Branches.CreateAsync(dto);
        var again = await Branches.CreateAsync(dto);

        var branch = Assert.Single(Lis.HospitalBranches);
        Assert.Equal((created.Value.LisBranchId, "North", "B1", insurer, lisPlan), (branch.Id, branch.Name, branch.Code, branch.InsuranceCompanyId, (int)branch.PricePlanId!));
        Assert.Equal(branch.Id, again.Value.LisBranchId);
    }

    [Fact]
    public async Task Update_branch_renames_and_keeps_lis_defaults_when_unmapped()
    {
        var planId = Guid.NewGuid();
        var lisPlan = await CreatePlanAsync(planId);
        var branchId = Guid.NewGuid();
        await Branches.CreateAsync(new ExternalBranchDto { ExternalBranchId = branchId, Name = "North", ExternalCoveragePlanId = planId });

        // The coverage plan id here is unmapped. The update is still expected to succeed, renaming
        // the branch while keeping the price plan it got at creation.
        var updated = await Branches.UpdateAsync(
            new ExternalBranchDto { ExternalBranchId = branchId, ExternalBranchCode = "B2", Name = "South", ExternalCoveragePlanId = Guid.NewGuid() });

        var branch = Assert.Single(Lis.HospitalBranches);
        Assert.True(updated.IsSuccess);
        Assert.Equal(("South", "B2", lisPlan), (branch.Name, branch.Code, (int)branch.PricePlanId!));
    }

    [Fact]
    public async Task Sync_branch_coverage_plans_links_exactly_the_mapped_plans()
    {
        var branchId = Guid.NewGuid();
        var lisBranch = await CreateBranchAsync(branchId);
        Guid p1 = Guid.NewGuid(), p2 = Guid.NewGuid(), p3 = Guid.NewGuid();
        await CreatePlanAsync(p1);
        int l2 = await CreatePlanAsync(p2), l3 = await CreatePlanAsync(p3);
        await Branches.SyncBranchCoveragePlansAsync(new SyncBranchCoveragePlansDto { ExternalBranchId = branchId, ExternalCoveragePlanIds = [p1, p2] });

        // Worked counts: p2 was already linked and adds nothing. p3, listed twice, is linked once,
        // giving LinkedCount 1. p1 is missing from the new list and is unlinked, giving
        // UnlinkedCount 1. The unknown id is skipped, giving SkippedCount 1.
        var result = await Branches.SyncBranchCoveragePlansAsync(new SyncBranchCoveragePlansDto { ExternalBranchId = branchId, ExternalCoveragePlanIds = [p2, p3, p3, Guid.NewGuid()] });

        var r = result.Value;
        Assert.Equal((lisBranch, 1, 1, 1), (r.LisBranchId, r.LinkedCount, r.UnlinkedCount, r.SkippedCount));
        // Links live as the branch id inside each plan's comma-separated HospitalBranchIds, so
        // splitting on commas finds exactly the linked plans, here l2 and l3.
        var linked = Lis.PricePlans.Where(p => p.HospitalBranchIds.Split(',').Contains(lisBranch.ToString())).Select(p => p.Id);
        Assert.Equal([l2, l3], linked.Order());
    }

    [Fact]
    public async Task Add_service_creates_analysis_mapping_and_zero_default_price()
    {
        Guid child = Guid.NewGuid(), parent = Guid.NewGuid();
        var lisChild = await AddServiceAsync(child, "CH");

        // The child service is added first so that its external id can resolve to the LIS analysis
        // that becomes this panel's only child.
        var added = await Services.AddServiceAsync(new AddExternalServiceDto { ServiceId = parent, ServiceName = "Panel", ServiceHisCode = "PN", ChildServiceIds = [child] });
        // Unlike the insurer, plan and branch creates, which return the existing LIS id on a
        // repeat, a second add of the same service is expected to fail with an already-exists
        // error.
        var again = await Services.AddServiceAsync(new AddExternalServiceDto { ServiceId = parent });

        var analysis = Lis.Analyses.Single(a => a.Id == added.Value.LisAnalysisId);
        Assert.Equal(("Panel", "PN", lisChild), (analysis.Name, analysis.Code, Assert.Single(analysis.ChildAnalysisIds)));
        Assert.Equal(analysis.Id, (await ServiceMappings.GetByExternalServiceIdAsync(parent)).Value.LisAnalysisId);
        var seeded = Assert.Single(Lis.AnalysisPricePlans, r => r.AnalysisId == analysis.Id);
        Assert.Equal((Lis.PricePlans.Single(p => p.IsDefault).Id, 0m, 0m), (seeded.PricePlanId, seeded.PatientPrice, seeded.CoveragePrice));
        Assert.Equal(L("Service:ServiceMappingAlreadyExists"), Assert.Single(again.Errors).Message);
    }

    [Fact]
    public async Task Update_service_rewrites_analysis_and_mapping_code()
    {
        var id = Guid.NewGuid();
        var lisId = await AddServiceAsync(id);

        // The update passes the code as ServiceCode, whereas AddExternalServiceDto passes it as
        // ServiceHisCode. Both are expected to end up as the analysis Code and the mapping code.
        var updated = await Services.UpdateAsync(new UpdateExternalServiceDto { ServiceId = id, ServiceName = "Renamed", ServiceCode = "S2" });

        Assert.True(updated.IsSuccess);
        var analysis = Lis.Analyses.Single(a => a.Id == lisId);
        Assert.Equal(("Renamed", "S2"), (analysis.Name, analysis.Code));
        Assert.Equal("S2", (await ServiceMappings.GetByExternalServiceIdAsync(id)).Value.ExternalServiceCode);
    }

    [Fact]
    public async Task Delete_service_removes_mapping_analysis_and_prices()
    {
        var id = Guid.NewGuid();
        await AddServiceAsync(id);

        // Deletion is expected to remove the mapping, the analysis and the zero default-price row
        // created by the add. A later mapping lookup then fails.
        var deleted = await Services.DeleteByExternalServiceIdAsync(id);

        Assert.True(deleted.IsSuccess);
        Assert.Empty(Lis.Analyses);
        Assert.Empty(Lis.AnalysisPricePlans);
        Assert.True((await ServiceMappings.GetByExternalServiceIdAsync(id)).IsFailed);
    }

    [Fact]
    public async Task Sync_default_price_plan_prices_counts_added_updated_and_skipped()
    {
        Guid seeded = Guid.NewGuid(), unseeded = Guid.NewGuid();
        await AddServiceAsync(seeded, "1");
        var lisUnseeded = await AddServiceAsync(unseeded, "2");
        // Removing the seeded row straight from the LIS table leaves this service mapped but
        // without a default price, which sets up the added case.
        Lis.AnalysisPricePlans.RemoveAll(r => r.AnalysisId == lisUnseeded);

        // Worked counts: the seeded service already has a default row, so it is updated to 10. The
        // unseeded one has none, so a row is added at 20. The unknown service has no mapping and
        // is skipped, giving one each.
        var result = await Services.SyncDefaultPricePlanPricesAsync(new SyncDefaultPricePlanPricesDto
        {
            Services = [new() { ServiceId = seeded, PatientPrice = 10 }, new() { ServiceId = unseeded, PatientPrice = 20 }, new() { ServiceId = Guid.NewGuid(), PatientPrice = 30 }]
        });

        Assert.Equal((1, 1, 1), (result.Value.Added, result.Value.Updated, result.Value.Skipped));
        var defaultPlan = Lis.PricePlans.Single(p => p.IsDefault).Id;
        // The rows are ordered by AnalysisId; the seeded service was added first and is expected
        // to hold the lower id, so its 10 comes before 20.
        Assert.Equal([10m, 20m], Lis.AnalysisPricePlans.Where(r => r.PricePlanId == defaultPlan).OrderBy(r => r.AnalysisId).Select(r => r.PatientPrice));
    }
}

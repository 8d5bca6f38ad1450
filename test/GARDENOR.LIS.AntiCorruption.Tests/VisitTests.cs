/*
 * Runs the visit service over one seeded case. SeedAsync maps a patient, a branch and three
 * analyses and prices two of them under the default plan, and NewOrder builds order O1 from two of
 * those services. OrderAsync seeds, creates O1 and keeps its id and code in _order, which
 * AddAsync, CollectAsync, SampleIdsAsync and the other follow-up calls use, so it has to run
 * before them. Tests then read the LIS data through Lis to check visit rows, money owed, plan
 * choice, cancellation, suspension and reports.
 */
using CureMedLISv2.Data.Entities;
using ElmeRenLISv2.Common;
using GARDENOR.LIS.AntiCorruption.Args.CoveragePlanMapping;
using GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.Args.PatientMapping;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.DTOs.BranchMapping;
using GARDENOR.LIS.AntiCorruption.Managers;
using GARDENOR.LIS.AntiCorruption.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Tests;

public class VisitTests : AntiCorruptionTestBase
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own branch and service ids.
    /// </summary>
    private readonly Guid _branchId = Guid.NewGuid();
    /// <summary>
    /// External service ids; SeedAsync maps the one at index i to analysis i + 1.
    /// </summary>
    private readonly Guid[] _services = { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
    /// <summary>
    /// Set by OrderAsync; before that it names no created order.
    /// </summary>
    private ExternalOrderDto _order = new();

    /// <summary>
    /// Resolved again on each use.
    /// </summary>
    private IAntiCorruptionVisitService Visits => Get<IAntiCorruptionVisitService>();

    /// <summary>Mapped LIS patient P1, branch B1 (no plan of its own), analyses n = 1..3 (code An, HIS code Hn,
    /// name "Test n"); the default plan (1) prices 1 at 10 and 2 at 25, not 3.</summary>
    private async Task SeedAsync()
    {
        // The patient and branch mappings give LIS id 1 outright rather than the new ids, which
        // agrees with the ids the summary gives for this patient and branch.
        Lis.Patients.Add(new Patient { Id = Lis.NewId<Patient>(), Name = "Ann", HISCode = "P1" });
        await Get<IPatientMappingManager>().CreateAsync(new CreatePatientMappingArgs { Id = Guid.NewGuid(), ExternalPatientId = Guid.NewGuid(), ExternalPatientCode = "P1", LisPatientId = 1, LisPatientHisCode = "P1" });
        Lis.HospitalBranches.Add(new HospitalBranch { Id = Lis.NewId<HospitalBranch>(), Name = "Main", Code = "B1" });
        await Get<IBranchMappingService>().CreateAsync(new CreateBranchMappingDto { ExternalBranchId = _branchId, ExternalBranchCode = "B1", LisBranchId = 1 });
        foreach (var serviceId in _services)
        {
            // Each analysis takes its name, code, service code and HIS code from its new id, so
            // analysis 2 is "Test 2", "A2", "S2" and "H2". Later tests refer to analyses by these
            // codes.
            var id = Lis.NewId<Analysis>();
            Lis.Analyses.Add(new Analysis { Id = id, Name = $"Test {id}", Code = $"A{id}" });
            await Get<IExternalServiceMappingManager>().CreateAsync(new CreateExternalServiceMappingArgs { Id = Guid.NewGuid(), ExternalServiceId = serviceId, ExternalServiceCode = $"S{id}", LisAnalysisHisCode = $"H{id}", LisAnalysisId = id });
        }
        // Only analyses 1 and 2 get prices under plan 1. Analysis 3 stays unpriced there, which
        // the validity and add tests rely on.
        Lis.AnalysisPricePlans.Add(new AnalysisPricePlan { PricePlanId = 1, AnalysisId = 1, PatientPrice = 10 });
        Lis.AnalysisPricePlans.Add(new AnalysisPricePlan { PricePlanId = 1, AnalysisId = 2, PatientPrice = 25 });
    }

    /// <summary>Order O1: analysis 1 twice and analysis 2 once, 45 owed.</summary>
    private ExternalVisitDto NewOrder() => new()
    {
        ExternalOrderId = Guid.NewGuid(),
        ExternalOrderCode = "O1",
        PatientCode = "P1",
        BranchId = _branchId,
        Services = { new() { ServiceId = _services[0], Count = 2 }, new() { ServiceId = _services[1] } }
    };

    /// <summary>Seeds and creates order O1; _order then names it.</summary>
    private async Task OrderAsync()
    {
        await SeedAsync();
        var order = NewOrder();
        Assert.True((await Visits.CreateVisitAsync(order)).IsSuccess);
        // Only the order id and code are kept, and later calls identify O1 through them.
        _order = new ExternalOrderDto { OrderId = order.ExternalOrderId, OrderCode = "O1" };
    }

    /// <summary>
    /// Turns indexes into _services into service lines with Count unset; indexes start at 0, so
    /// Of(1, 2) means analyses 2 and 3. An unset count is billed as one, as O1's total of 45 = 2 ×
    /// 10 + 25 shows.
    /// </summary>
    private List<OrderServiceDto> Of(params int[] indexes) => indexes.Select(i => new OrderServiceDto { ServiceId = _services[i] }).ToList();

    /// <summary>
    /// Adds services to O1 by its order id, under the seeded branch.
    /// </summary>
    private Task<ResultDto> AddAsync(List<OrderServiceDto> services) =>
        Visits.AddOrderServiceAsync(new AddOrderServicesDto { OrderId = _order.OrderId, BranchId = _branchId, Services = services });

    /// <summary>
    /// Cancels by analysis HIS code on order code O1, for example "H2" for analysis 2.
    /// </summary>
    private Task<ResultDto<CancelVisitAnalysisResultDto>> CancelAsync(string serviceHisCode) =>
        Visits.CancelVisitAnalysisAsync(new ExternalCancelVisitAnalysisDto { ExternalOrderCode = "O1", CanceledServices = new() { serviceHisCode } });

    /// <summary>
    /// Each collection must succeed; the amount is read from the visit afterwards.
    /// </summary>
    private async Task CollectAsync() => Assert.True((await Visits.CollectMoneyAsync(_order)).IsSuccess);

    private async Task<List<string>> SampleIdsAsync() => (await Visits.GetSampleIdsAsync(new VisitSampleIdDto { OrderId = _order.OrderId })).Value.SampleIds;

    [Fact]
    public async Task Create_visit_registers_priced_analyses_and_maps_the_order()
    {
        await SeedAsync();

        var created = await Visits.CreateVisitAsync(NewOrder());
        var mapping = await Get<IExternalOrderMappingAppService>().GetByExternalOrderCodeAsync("O1");

        // There is one row per service line carrying the unit price: 10 for analysis 1 and 25 for
        // analysis 2. The count of 2 is held apart from the price.
        Assert.Equal(new[] { 10m, 25m }, Lis.VisitAnalyses.Select(a => a.Price));
        // Each row has its own sample id.
        Assert.Equal(2, Lis.VisitAnalyses.Select(a => a.SampleId).Distinct().Count());
        // The visit is registered by the single LIS user present at the start.
        Assert.Equal(Lis.Users.Single().Id, Lis.Visits.Single().RegisteredBy);
        // The order mapping records the LIS visit id and HIS code that the create call answered.
        Assert.Equal((created.Value.LisVisitId, created.Value.LisVisitHisCode), (mapping.Value.LisVisitId, mapping.Value.LisVisitHisCode));
    }

    [Fact]
    public async Task Create_visit_fails_naming_the_unmapped_patient_branch_or_service()
    {
        await SeedAsync();
        // Builds O1, applies one change and returns the single error message of the failed create.
        async Task<string> FailAsync(Action<ExternalVisitDto> change)
        {
            var order = NewOrder();
            change(order);
            return (await Visits.CreateVisitAsync(order)).Errors.Single().Message;
        }
        var otherId = Guid.NewGuid();

        // The patient is matched by code, so its error names "P9"; the branch and service errors
        // name the unmapped Guid instead.
        Assert.Equal("No patient mapping was found for P9.", await FailAsync(o => o.PatientCode = "P9"));
        Assert.Equal($"No branch mapping was found for {otherId}.", await FailAsync(o => o.BranchId = otherId));
        Assert.Equal($"No external service mapping was found for {otherId}.", await FailAsync(o => o.Services[1].ServiceId = otherId));
        // None of the three failures wrote a visit.
        Assert.Empty(Lis.Visits);
    }

    [Fact]
    public async Task Repeated_order_answers_the_same_visit_and_creates_no_second()
    {
        await SeedAsync();
        var order = NewOrder();

        var first = await Visits.CreateVisitAsync(order);
        // Sending the same order, with the same external id, a second time answers the first
        // visit.
        var second = await Visits.CreateVisitAsync(order);

        Assert.Equal((first.Value.LisVisitId, first.Value.LisVisitHisCode), (second.Value.LisVisitId, second.Value.LisVisitHisCode));
        Assert.Single(Lis.Visits);
    }

    [Fact]
    public async Task Add_order_service_adds_priced_services_to_the_visit()
    {
        await OrderAsync();

        // Three of analysis 2 are added. The new row is the third, after O1's two, with unit price
        // 25 and Count 3.
        var added = await AddAsync(new() { new() { ServiceId = _services[1], Count = 3 } });

        Assert.True(added.IsSuccess);
        Assert.Equal((25m, 3), (Lis.VisitAnalyses[2].Price, Lis.VisitAnalyses[2].Count));
    }

    [Fact]
    public async Task One_unpriced_service_blocks_the_whole_add()
    {
        await OrderAsync();

        // Analyses 2 and 3 are added, but 3 has no price under the default plan. The whole add
        // fails, its message lists the unpriced names, and the visit keeps only O1's two rows.
        var added = await AddAsync(Of(1, 2));

        Assert.Equal("These services are not priced in the price plan 'Default': Test 3", added.Errors.Single().Message);
        Assert.Equal(2, Lis.VisitAnalyses.Count);
    }

    [Fact]
    public async Task Check_services_validity_marks_each_service_under_the_effective_plan()
    {
        await SeedAsync();

        // Analyses 1 and 3 are checked under the effective plan, the default plan 1, since branch
        // B1 has none of its own. Analysis 1 is priced and 3 is not, so the set is invalid, but
        // each service still gets its own flag.
        var check = await Visits.CheckServicesValidityAsync(new CheckServicesValidityDto { BranchId = _branchId, Services = Of(0, 2) });

        Assert.Equal((false, 1, "Default"), (check.Value.IsValid, check.Value.EffectivePricePlanId, check.Value.EffectivePricePlanName));
        Assert.Equal(new[] { true, false }, check.Value.Services.Select(s => s.IsPriced));
    }

    [Fact]
    public async Task Effective_plan_is_the_branchs_own_else_the_default()
    {
        await SeedAsync();
        // Gold is the next price plan. The price row below refers to it as id 2 and prices
        // analysis 3 at 7.
        Lis.PricePlans.Add(new PricePlan { Id = Lis.NewId<PricePlan>(), Name = "Gold" });
        Lis.AnalysisPricePlans.Add(new AnalysisPricePlan { PricePlanId = 2, AnalysisId = 3, PatientPrice = 7 });
        var input = new CheckServicesValidityDto { BranchId = _branchId, Services = Of(2) };

        // With the branch's own plan set to Gold, analysis 3 is priced. Clearing the plan falls
        // back to the default, where analysis 3 has no price.
        Lis.HospitalBranches[0].PricePlanId = 2;
        var own = (await Visits.CheckServicesValidityAsync(input)).Value;
        Lis.HospitalBranches[0].PricePlanId = null;
        var fallback = (await Visits.CheckServicesValidityAsync(input)).Value;

        Assert.Equal((true, "Gold"), (own.IsValid, own.EffectivePricePlanName));
        Assert.Equal((false, "Default"), (fallback.IsValid, fallback.EffectivePricePlanName));
    }

    [Fact]
    public async Task Check_service_validity_finds_the_service_by_mapping_or_code_and_checks_the_right_plan()
    {
        await SeedAsync();
        var coveragePlanId = Guid.NewGuid();
        Lis.PricePlans.Add(new PricePlan { Id = Lis.NewId<PricePlan>(), Name = "Gold" });
        await Get<ICoveragePlanMappingManager>().CreateAsync(new CreateCoveragePlanMappingArgs { Id = Guid.NewGuid(), ExternalCoveragePlanId = coveragePlanId, ExternalCoveragePlanCode = "C1", LisPricePlanId = 2 });

        // The service is found by its mapping, so the code is ignored, and analysis 1 is priced by
        // default.
        Assert.True((await Visits.CheckServiceValidityAsync(_services[0], "unused")).IsSuccess);
        // An unknown service id falls back to the analysis code: "A2" finds analysis 2, priced at
        // 25 by default.
        Assert.True((await Visits.CheckServiceValidityAsync(Guid.NewGuid(), "A2")).IsSuccess);
        // "A3" finds analysis 3, which has no default price.
        Assert.Equal("The service is not priced in the default price plan.", (await Visits.CheckServiceValidityAsync(Guid.NewGuid(), "A3")).Errors.Single().Message);
        // A coverage plan id switches the check to its mapped price plan, Gold (2). Gold prices
        // nothing here, so analysis 1 fails under it.
        Assert.Equal("The service is not priced in price plan 2.", (await Visits.CheckServiceValidityAsync(_services[0], "", coveragePlanId)).Errors.Single().Message);
        // Neither a mapping nor the code "A9" finds a service.
        Assert.Equal("No service was found with the given id or code.", (await Visits.CheckServiceValidityAsync(Guid.NewGuid(), "A9")).Errors.Single().Message);
    }

    [Fact]
    public async Task Get_sample_ids_gives_the_visits_samples()
    {
        await OrderAsync();

        // The samples listed are those of the visit's rows, in row order.
        Assert.Equal(Lis.VisitAnalyses.Select(a => a.SampleId), await SampleIdsAsync());
    }

    [Fact]
    public async Task Collect_money_records_what_the_visit_owes()
    {
        await OrderAsync();

        await CollectAsync();
        // An order id that maps to no visit fails.
        var unknown = await Visits.CollectMoneyAsync(new ExternalOrderDto { OrderId = Guid.NewGuid() });

        // The paid amount is everything O1 owed, 45, and a payment time is set.
        Assert.Equal(45m, Lis.Visits[0].PaidAmount);
        Assert.NotNull(Lis.Visits[0].PaidAt);
        Assert.False(unknown.IsSuccess);
    }

    [Fact]
    public async Task After_a_payment_only_what_is_still_owed_is_collected()
    {
        await OrderAsync();
        await CollectAsync();
        // After 45 is paid, one more analysis 1 is added, raising the amount owed by 10.
        await AddAsync(Of(0));

        await CollectAsync();
        await CollectAsync();

        // Two more collections are made: the first takes the 10 and the second finds nothing owed.
        // The total is therefore 55 = 45 + 10, not 65.
        Assert.Equal(55m, Lis.Visits[0].PaidAmount);
    }

    [Fact]
    public async Task Get_result_visit_time_log_gives_registration_and_payment_times()
    {
        await OrderAsync();
        await CollectAsync();

        // Registration and payment times come straight from the visit row.
        var log = await Visits.GetResultVisitTimeLogAsync(_order);
        var unknown = await Visits.GetResultVisitTimeLogAsync(new ExternalOrderDto { OrderId = Guid.NewGuid() });

        Assert.Equal((Lis.Visits[0].RegisteredAt, Lis.Visits[0].PaidAt), (log.Value.RegisteredAt, log.Value.PaidAt));
        // An order with no visit fails with one error rather than answering empty times.
        Assert.Equal("No registration or payment times were found for the order's visit.", unknown.Errors.Single().Message);
    }

    [Fact]
    public async Task Cancel_visit_analysis_cancels_the_named_services()
    {
        await OrderAsync();

        // "H2" is analysis 2's HIS code, which is on the visit; "H3" is analysis 3's, which O1
        // does not contain.
        var cancelled = await CancelAsync("H2");
        var notOnVisit = await CancelAsync("H3");

        Assert.True(cancelled.Value.Success);
        Assert.Equal(VisitAnalysisStatus.Cancelled, Lis.VisitAnalyses[1].Status);
        // The second refusal arrives as a successful result whose Value carries Success false and
        // the message. The failure is therefore read from Value, not from the result's own state.
        Assert.Equal((false, "The LIS did not find one of the analyses on the visit."), (notOnVisit.Value.Success, notOnVisit.Value.ErrorMessage));
    }

    [Fact]
    public async Task A_cancelled_analysis_leaves_the_samples_and_the_money_owed()
    {
        await OrderAsync();

        await CancelAsync("H2");
        await CollectAsync();

        // Once analysis 2 is cancelled, only analysis 1's sample remains, and only its 2 × 10 = 20
        // is collected.
        Assert.Equal(new[] { Lis.VisitAnalyses[0].SampleId }, await SampleIdsAsync());
        Assert.Equal(20m, Lis.Visits[0].PaidAmount);
    }

    [Fact]
    public async Task Suspend_visit_suspends_services_by_id_or_code()
    {
        await OrderAsync();

        // One service is named by id (analysis 1) and one by analysis code "A2"; both rows become
        // Suspended.
        var suspended = await Visits.SuspendVisitAsync(new SuspendVisitDto { OrderCode = "O1", ServiceIds = { _services[0] }, ServiceCodes = { "A2" } });

        Assert.True(suspended.IsSuccess);
        Assert.All(Lis.VisitAnalyses, a => Assert.Equal(VisitAnalysisStatus.Suspended, a.Status));
    }

    [Fact]
    public async Task Suspend_with_a_code_not_on_the_visit_fails_and_changes_nothing()
    {
        await OrderAsync();

        // "A3" names an analysis not on the visit, so the call fails. Analysis 1, though matched
        // by id, is left Active too, so suspension applies to all or none.
        var suspended = await Visits.SuspendVisitAsync(new SuspendVisitDto { OrderCode = "O1", ServiceIds = { _services[0] }, ServiceCodes = { "A3" } });

        Assert.Equal("The visit could not be suspended.", suspended.Errors.Single().Message);
        Assert.All(Lis.VisitAnalyses, a => Assert.Equal(VisitAnalysisStatus.Active, a.Status));
    }

    [Fact]
    public async Task Print_report_prints_every_analysis_when_none_is_named()
    {
        await OrderAsync();

        // With no service codes, every analysis of O1 gets a page titled "name (code)". An unknown
        // order code, O9, fails.
        var report = await Visits.PrintReportAsync(new ExternalPrintReportDto { OrderCode = "O1" });
        var unknown = await Visits.PrintReportAsync(new ExternalPrintReportDto { OrderCode = "O9" });

        Assert.Equal(new[] { "Test 1 (A1)", "Test 2 (A2)" }, report.Value.Select(p => p.Title));
        // The page text carries the name of the seeded LIS patient.
        Assert.Contains("Patient: Ann", report.Value[0].Content);
        Assert.False(unknown.IsSuccess);
    }

    [Fact]
    public async Task Report_covers_only_the_chosen_services()
    {
        await OrderAsync();

        // Services are chosen by HIS code here, so "H2" picks analysis 2 only.
        var report = await Visits.PrintReportAsync(new ExternalPrintReportDto { OrderCode = "O1", ServiceCodes = new() { "H2" } });

        Assert.Equal("Test 2 (A2)", report.Value.Single().Title);
    }

    [Fact]
    public async Task Get_visit_analysis_test_result_data_gives_each_analysis_with_empty_results()
    {
        await OrderAsync();

        // HIS code "H1" selects analysis 1. With no results entered, Result and Unit come back
        // empty and the status reads "Active".
        var results = await Visits.GetVisitAnalysisTestResultDataAsync(new ExternalPrintReportDto { OrderCode = "O1", ServiceCodes = new() { "H1" } });

        var result = results.Value.Single();
        Assert.Equal(("A1", "Test 1", "Active", "", ""), (result.AnalysisCode, result.AnalysisName, result.Status, result.Result, result.Unit));
    }
}

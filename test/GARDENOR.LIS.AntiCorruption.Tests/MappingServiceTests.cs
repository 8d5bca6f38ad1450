/*
 * Checks each mapping service end to end. A test creates one row, either through the service's own
 * create call or through its manager, then reads it back by every key the service offers: external
 * id, external code, LIS id and row id. Services and managers are resolved through Get. Every test
 * starts with no mapping rows, which is what lets Assert.Single and Assert.Empty count them. The
 * last tests cover the configuration lookup, refusal of duplicate or missing ids, and the many-id
 * service lookup.
 */
using GARDENOR.Common.ServiceContracts.Configuration;
using GARDENOR.LIS.AntiCorruption.Args.ExternalOrderMapping;
using GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.Args.PatientMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.BranchMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.CoveragePlanMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.DoctorMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.InsuranceProviderMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.UserMapping;
using GARDENOR.LIS.AntiCorruption.Managers;
using GARDENOR.LIS.AntiCorruption.Services;

namespace GARDENOR.LIS.AntiCorruption.Tests;

public class MappingServiceTests : AntiCorruptionTestBase
{
    [Fact]
    public async Task Branch_mapping_is_created_and_found_by_each_key()
    {
        var service = Get<IBranchMappingService>();
        var externalId = Guid.NewGuid();

        // Branch creation answers a plain result, so success is read from IsSuccess. The coverage
        // plan, insurance provider and user services instead answer a bool in Value.
        Assert.True((await service.CreateAsync(new CreateBranchMappingDto { ExternalBranchId = externalId, ExternalBranchCode = "B1", LisBranchId = 3 })).IsSuccess);

        // Each lookup asserts a field other than the key it searched by, so it proves both that a
        // row was found and that the row carries the values given to CreateAsync.
        Assert.Equal("B1", (await service.GetExternalBranchAsync(externalId)).Value.ExternalBranchCode);
        Assert.Equal(3, (await service.GetByExternalBranchIdAsync(externalId)).Value.LisBranchId);
        Assert.Equal(externalId, (await service.GetByExternalBranchCodeAsync("B1")).Value.ExternalBranchId);
        Assert.Equal(externalId, (await service.GetByLisBranchIdAsync(3)).Value.ExternalBranchId);
        // Exactly one row is listed, since no mappings exist at the start of a test.
        Assert.Single((await service.GetListAsync()).Value);
    }

    [Fact]
    public async Task Coverage_plan_mapping_is_created_and_found_by_each_key()
    {
        var service = Get<ICoveragePlanMappingAppService>();
        var externalId = Guid.NewGuid();

        // Value is the bool the create call answers; true means the mapping was stored.
        Assert.True((await service.CreateCoveragePlanMappingAsync(new CreateCoveragePlanMappingDto { ExternalCoveragePlanId = externalId, ExternalCoveragePlanCode = "CP", LisPricePlanId = 5 })).Value);

        // The row id is not known until the mapping is read back, so it is taken from this lookup
        // and then used for GetAsync.
        var mapping = (await service.GetByExternalCoveragePlanIdAsync(externalId)).Value;
        Assert.Equal(5, mapping.LisPricePlanId);
        Assert.Equal(externalId, (await service.GetAsync(mapping.Id)).Value.ExternalCoveragePlanId);
        Assert.Equal(externalId, (await service.GetByExternalCoveragePlanCodeAsync("CP")).Value.ExternalCoveragePlanId);
        Assert.Equal(externalId, (await service.GetByLisPricePlanIdAsync(5)).Value.ExternalCoveragePlanId);
        Assert.Single((await service.GetListAsync()).Value);
        // The mapped-id list holds only external ids, here just the one created.
        Assert.Equal([externalId], (await service.GetMappedExternalCoveragePlanIdsAsync()).Value);
    }

    [Fact]
    public async Task Doctor_mapping_is_created_and_found_by_each_key()
    {
        var service = Get<IDoctorMappingService>();
        var externalId = Guid.NewGuid();

        Assert.True((await service.CreateAsync(new CreateDoctorMappingDto { ExternalDoctorId = externalId, ExternalDoctorCode = "D1", LisDoctorId = 7 })).IsSuccess);

        // The row id is read through the doctor mapping manager and then used to check the
        // service's own GetAsync.
        var id = (await Get<IDoctorMappingManager>().GetByExternalDoctorIdAsync(externalId)).Value.Id;
        Assert.Equal(7, (await service.GetAsync(id)).Value.LisDoctorId);
        Assert.Equal(7, (await service.GetByExternalDoctorIdAsync(externalId)).Value.LisDoctorId);
        Assert.Equal(externalId, (await service.GetByExternalDoctorCodeAsync("D1")).Value.ExternalDoctorId);
        Assert.Equal(externalId, (await service.GetByLisDoctorIdAsync(7)).Value.ExternalDoctorId);
        Assert.Single((await service.GetListAsync()).Value);
    }

    [Fact]
    public async Task Insurance_provider_mapping_is_created_and_found_by_each_key()
    {
        var service = Get<IInsuranceProviderMappingAppService>();
        var externalId = Guid.NewGuid();

        // Same shape as the coverage plan test: create answers a bool, and the row id comes from
        // the lookup by external id.
        Assert.True((await service.CreateInsuranceProviderMappingAsync(new CreateInsuranceProviderMappingDto { ExternalInsuranceProviderId = externalId, ExternalInsuranceProviderCode = "IP", LisInsuranceCompanyId = 2 })).Value);

        var mapping = (await service.GetByExternalInsuranceProviderIdAsync(externalId)).Value;
        Assert.Equal(2, mapping.LisInsuranceCompanyId);
        Assert.Equal(externalId, (await service.GetAsync(mapping.Id)).Value.ExternalInsuranceProviderId);
        Assert.Equal(externalId, (await service.GetByExternalInsuranceProviderCodeAsync("IP")).Value.ExternalInsuranceProviderId);
        Assert.Equal(externalId, (await service.GetByLisInsuranceCompanyIdAsync(2)).Value.ExternalInsuranceProviderId);
        Assert.Single((await service.GetListAsync()).Value);
        Assert.Equal([externalId], (await service.GetMappedExternalInsuranceProviderIdsAsync()).Value);
    }

    [Fact]
    public async Task External_service_mapping_is_added_found_updated_and_deleted()
    {
        var service = Get<IExternalServiceMappingAppService>();
        var externalId = Guid.NewGuid();

        // Only the external id and code are given, and the service derives the LIS side from the
        // code. As the lookups below show, code "1042" yields LisAnalysisId 1042 and
        // LisAnalysisHisCode "1042".
        Assert.True((await service.AddServiceAsync(new ExternalServiceMappingDto { ExternalServiceId = externalId, ExternalServiceCode = "1042" })).IsSuccess);

        var id = (await Get<IExternalServiceMappingManager>().GetByExternalServiceIdAsync(externalId)).Value.Id;
        Assert.Equal(1042, (await service.GetByIdAsync(id)).Value.LisAnalysisId);
        Assert.Equal("1042", (await service.GetByExternalServiceIdAsync(externalId)).Value.LisAnalysisHisCode);
        Assert.Equal(externalId, (await service.GetByExternalServiceCodeAsync("1042")).Value.ExternalServiceId);
        // The number and the text form of the same code find the same row, one through the LIS
        // analysis id and one through the HIS code.
        Assert.Equal(externalId, (await service.GetByLisAnalysisIdAsync(1042)).Value.ExternalServiceId);
        Assert.Equal(externalId, (await service.GetByLisAnalysisHisCodeAsync("1042")).Value.ExternalServiceId);
        // The many-id lookup with one mapped id answers a one-item list. A list holding an
        // unmapped id fails as a whole, as the last test shows.
        Assert.Single((await service.GetByExternalServiceIdsAsync([externalId])).Value);

        // Update re-derives the LIS analysis from the new code: "2001" moves LisAnalysisId from
        // 1042 to 2001 on the row found by external id.
        Assert.True((await service.UpdateAsync(new ExternalServiceMappingDto { ExternalServiceId = externalId, ExternalServiceCode = "2001" })).IsSuccess);
        Assert.Equal(2001, (await service.GetByExternalServiceIdAsync(externalId)).Value.LisAnalysisId);

        Assert.True((await service.DeleteByExternalServiceIdAsync(externalId)).IsSuccess);
        // After deletion, the lookup by external id fails rather than answering an empty value.
        Assert.True((await service.GetByExternalServiceIdAsync(externalId)).IsFailed);
    }

    [Fact]
    public async Task User_mapping_is_created_found_and_deleted()
    {
        var service = Get<IUserMappingAppService>();
        var externalId = Guid.NewGuid();

        // Creation answers a bool in Value. The row id is read back by external id for GetAsync
        // and for the delete.
        Assert.True((await service.CreateUserMappingAsync(new ExternalCreateUserMappingDto { ExternalUserId = externalId, ExternalUserCode = "U1", LisUserId = 4 })).Value);

        var mapping = (await service.GetByExternalUserIdAsync(externalId)).Value;
        Assert.Equal(4, (await service.GetAsync(mapping.Id)).Value.LisUserId);
        Assert.Equal(externalId, (await service.GetByExternalUserCodeAsync("U1")).Value.ExternalUserId);
        Assert.Equal(externalId, (await service.GetByLisUserIdAsync(4)).Value.ExternalUserId);
        Assert.Equal([externalId], (await service.GetMappedExternalUserIdsAsync()).Value);

        // Deleting by row id answers true, and GetAsync with that same id then fails.
        Assert.True((await service.DeleteUserMappingAsync(mapping.Id)).Value);
        Assert.True((await service.GetAsync(mapping.Id)).IsFailed);
    }

    [Fact]
    public async Task Patient_mapping_look_ups_answer_empty_then_find_a_stored_row()
    {
        var service = Get<IPatientMappingAppService>();
        var externalId = Guid.NewGuid();
        // No row exists yet, so the list is empty and the lookup fails with a message naming the
        // external id it was given.
        Assert.Empty((await service.GetListAsync()).Value);
        Assert.Equal($"No patient mapping was found for {externalId}.", (await service.GetByExternalPatientIdAsync(externalId)).Errors.Single().Message);

        var id = Guid.NewGuid();
        // The app service is only read in this test. The row is written through the manager with a
        // chosen Id so that GetAsync can find it by that id.
        await Get<IPatientMappingManager>().CreateAsync(new CreatePatientMappingArgs { Id = id, ExternalPatientId = externalId, ExternalPatientCode = "P1", LisPatientId = 9, LisPatientHisCode = "H9" });

        Assert.Equal("H9", (await service.GetAsync(id)).Value.LisPatientHisCode);
        Assert.Equal(9, (await service.GetByExternalPatientIdAsync(externalId)).Value.LisPatientId);
        Assert.Equal(externalId, (await service.GetByExternalPatientCodeAsync("P1")).Value.ExternalPatientId);
        Assert.Equal(externalId, (await service.GetByLisPatientIdAsync(9)).Value.ExternalPatientId);
        Assert.Equal([externalId], (await service.GetMappedExternalPatientIdsAsync()).Value);
    }

    [Fact]
    public async Task External_order_mapping_look_ups_answer_empty_then_find_a_stored_row()
    {
        var service = Get<IExternalOrderMappingAppService>();
        var externalId = Guid.NewGuid();
        Assert.Empty((await service.GetListAsync()).Value);
        // An order lookup before any row exists fails; only the failure is checked, not its
        // message.
        Assert.True((await service.GetByExternalOrderIdAsync(externalId)).IsFailed);

        var id = Guid.NewGuid();
        await Get<IExternalOrderMappingManager>().CreateAsync(new CreateExternalOrderMappingArgs { Id = id, ExternalOrderId = externalId, ExternalOrderCode = "O1", LisVisitId = 11, LisVisitHisCode = "V11" });

        var found = (await service.GetAsync(id)).Value;
        Assert.Equal(11, found.LisVisitId);
        // CreationTime is not among the create args yet comes back set, so it is filled in when
        // the row is stored.
        Assert.NotEqual(default, found.CreationTime);
        // All four keys lead back to the same row id: external id, external code, LIS visit id and
        // LIS HIS code.
        Assert.Equal(id, (await service.GetByExternalOrderIdAsync(externalId)).Value.Id);
        Assert.Equal(id, (await service.GetByExternalOrderCodeAsync("O1")).Value.Id);
        Assert.Equal(id, (await service.GetByLisVisitIdAsync(11)).Value.Id);
        Assert.Equal(id, (await service.GetByLisVisitHisCodeAsync("V11")).Value.Id);
    }

    [Fact]
    public async Task Configuration_gives_a_present_key_and_fails_an_absent_one()
    {
        var service = Get<IConfigurationAppService>();

        // The key is a ':'-separated path into nested configuration sections, and the test host's
        // configuration sets it to "Warning".
        Assert.Equal("Warning", (await service.GetConfigurationAsync("Logging:LogLevel:Microsoft.AspNetCore")).Value);
        // An absent key is a failure carrying one error that names the key, not a success with an
        // empty value.
        Assert.Equal("The configuration value 'Missing:Key' is not set.", (await service.GetConfigurationAsync("Missing:Key")).Errors.Single().Message);
    }

    [Fact]
    public async Task Managers_refuse_duplicates_and_missing_ids()
    {
        var branches = Get<IBranchMappingService>();
        var externalId = Guid.NewGuid();
        await branches.CreateAsync(new CreateBranchMappingDto { ExternalBranchId = externalId, ExternalBranchCode = "B1", LisBranchId = 3 });

        // The second create shares only the external id, with a new code and LIS id, and is still
        // refused. The external id alone therefore marks a duplicate.
        var duplicate = await branches.CreateAsync(new CreateBranchMappingDto { ExternalBranchId = externalId, ExternalBranchCode = "B2", LisBranchId = 4 });
        Assert.Equal($"A branch mapping already exists for external id {externalId}.", duplicate.Errors.Single().Message);
        // A lookup by an unused LIS id fails with a message naming that id.
        Assert.Equal("No branch mapping was found for 99.", (await branches.GetByLisBranchIdAsync(99)).Errors.Single().Message);

        var missing = Guid.NewGuid();
        // Updating and deleting by an id that no row has both fail instead of doing nothing.
        Assert.True((await Get<IExternalServiceMappingManager>().UpdateAsync(missing, new UpdateExternalServiceMappingArgs())).IsFailed);
        Assert.True((await Get<IUserMappingAppService>().DeleteUserMappingAsync(missing)).IsFailed);
    }

    [Fact]
    public async Task Service_ids_look_up_fails_naming_the_first_unmapped_id()
    {
        var service = Get<IExternalServiceMappingAppService>();
        var mapped = Guid.NewGuid();
        var unmapped = Guid.NewGuid();
        // Only the first id gets a mapping; the second is never added.
        await service.AddServiceAsync(new ExternalServiceMappingDto { ExternalServiceId = mapped, ExternalServiceCode = "7" });

        var result = await service.GetByExternalServiceIdsAsync([mapped, unmapped]);

        // Asking for both ids fails the whole call with a single error naming the unmapped id. The
        // mapped one is not returned on its own.
        Assert.Equal($"No external service mapping was found for {unmapped}.", result.Errors.Single().Message);
    }
}

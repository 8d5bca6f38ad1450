/*
 * Covers the doctor, patient and user services, which write rows into the LIS data held in Lis and
 * keep mappings from external ids to those rows. Each test checks the LIS row and, where it
 * matters, the mapping. Create paths are checked for repeats. Update paths are checked for the
 * case with no mapping, where patients are matched by HIS code and users by user name before a
 * mapping is added. Expected errors are built with Text, so they follow the localized resource
 * rather than fixed strings.
 */
using CureMedLISv2.Data.Entities;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.DTOs.AclDoctor;
using GARDENOR.LIS.AntiCorruption.DTOs.BranchMapping;
using GARDENOR.LIS.AntiCorruption.DTOs.PatientMapping;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using GARDENOR.LIS.AntiCorruption.Services;
using Microsoft.Extensions.Localization;

namespace GARDENOR.LIS.AntiCorruption.Tests;

/// <summary>Doctors, patients and users: the ACL services over the LIS stand-in and their mappings.</summary>
public class PeopleTests : AntiCorruptionTestBase
{
    /// <summary>
    /// Builds the localized message for key with its format args, so expected errors follow the
    /// resource text.
    /// </summary>
    private string Text(string key, params object[] args) => Get<IStringLocalizer<AntiCorruptionResource>>()[key, args];

    /// <summary>
    /// Adds a LIS patient with no mapping and returns its new id. Tests use it to reach the paths
    /// that find a patient by HIS code or by LIS id alone.
    /// </summary>
    private int AddLisPatient(string hisCode)
    {
        var patient = new Patient { Id = Lis.NewId<Patient>(), Name = "LIS patient", HISCode = hisCode };
        Lis.Patients.Add(patient);
        return patient.Id;
    }

    /// <summary>
    /// Creates a user through the user service with a fixed name and a default code, and returns
    /// the LIS user id from the result.
    /// </summary>
    private async Task<int> CreateUserAsync(Guid externalId, string code = "u.one") =>
        (await Get<IAntiCorruptionUserService>().CreateUserAsync(new ExternalCreateUserDto { ExternalUserId = externalId, ExternalUserCode = code, Name = "User One" })).Value.LisUserId;

    [Fact]
    public async Task Doctor_create_adds_lis_doctor_and_mapping()
    {
        var externalId = Guid.NewGuid();

        // Create writes a LIS doctor and a mapping. The mapping is read through the manager to
        // check that it points at that doctor.
        var created = await Get<IAntiCorruptionDoctorService>().CreateAsync(new CreateExternalDoctorDto { ExternalDoctorId = externalId, ExternalDoctorCode = "D1", Name = "Dr. A" });
        var mapping = await Get<IDoctorMappingManager>().GetByExternalDoctorIdAsync(externalId);

        Assert.True(created.IsSuccess);
        var doctor = Assert.Single(Lis.Doctors);
        // The LIS doctor takes its name from Name and its code from ExternalDoctorCode.
        Assert.Equal(("Dr. A", "D1"), (doctor.Name, doctor.Code));
        Assert.Equal(doctor.Id, mapping.Value.LisDoctorId);
    }

    [Fact]
    public async Task Doctor_create_twice_fails_with_already_exists()
    {
        var service = Get<IAntiCorruptionDoctorService>();
        var input = new CreateExternalDoctorDto { ExternalDoctorId = Guid.NewGuid(), ExternalDoctorCode = "D1", Name = "Dr. A" };
        await service.CreateAsync(input);

        // The identical input is sent again and refused. The doctor count stays at one, so a
        // refused create writes nothing.
        var again = await service.CreateAsync(input);

        Assert.False(again.IsSuccess);
        Assert.Equal(Text("Doctor:DoctorAlreadyExists"), again.Errors.Single().Message);
        Assert.Single(Lis.Doctors);
    }

    [Fact]
    public async Task Doctor_update_changes_mapped_lis_doctor()
    {
        var service = Get<IAntiCorruptionDoctorService>();
        var externalId = Guid.NewGuid();
        await service.CreateAsync(new CreateExternalDoctorDto { ExternalDoctorId = externalId, ExternalDoctorCode = "D1", Name = "Dr. A" });

        // Update finds the LIS doctor through the mapping and overwrites name and code in place:
        // the one doctor goes from "Dr. A", "D1" to "Dr. B", "D2".
        var updated = await service.UpdateAsync(new UpdateExternalDoctorDto { ExternalDoctorId = externalId, ExternalDoctorCode = "D2", Name = "Dr. B" });

        Assert.True(updated.IsSuccess);
        Assert.Equal(("Dr. B", "D2"), (Lis.Doctors.Single().Name, Lis.Doctors.Single().Code));
    }

    [Fact]
    public async Task Doctor_update_fails_when_unmapped_or_its_lis_doctor_is_gone()
    {
        var service = Get<IAntiCorruptionDoctorService>();
        var externalId = Guid.NewGuid();
        await service.CreateAsync(new CreateExternalDoctorDto { ExternalDoctorId = externalId, Name = "Dr. A" });
        // The LIS id is taken before Clear, because afterwards no doctor row remains to read it
        // from; the mapping still points at it.
        var lisId = Lis.Doctors.Single().Id;
        Lis.Doctors.Clear();

        // Two failures are produced: an external id with no mapping, and a mapped id whose LIS
        // doctor no longer exists. The second error names the LIS id the mapping held.
        var unmapped = await service.UpdateAsync(new UpdateExternalDoctorDto { ExternalDoctorId = Guid.NewGuid(), Name = "X" });
        var gone = await service.UpdateAsync(new UpdateExternalDoctorDto { ExternalDoctorId = externalId, Name = "X" });

        Assert.False(unmapped.IsSuccess);
        Assert.Equal(Text("Doctor:DoctorNotFound", lisId), gone.Errors.Single().Message);
    }

    [Fact]
    public async Task Patient_create_adds_lis_patient_with_his_code_and_mapping()
    {
        var externalId = Guid.NewGuid();

        // The external patient code becomes the LIS HIS code, and the result echoes the new LIS id
        // and that code.
        var created = await Get<IAntiCorruptionPatientService>().CreatePatientAsync(new ExternalPatientDto { ExternalPatientId = externalId, ExternalPatientCode = "P1", Name = "Pat" });
        var mapping = await Get<IPatientMappingManager>().GetByExternalPatientIdAsync(externalId);

        var patient = Assert.Single(Lis.Patients);
        Assert.Equal(("Pat", "P1"), (patient.Name, patient.HISCode));
        Assert.Equal((true, patient.Id, "P1"), (created.Value.Success, created.Value.LisPatientId, created.Value.LisPatientHISCode));
        Assert.Equal((patient.Id, "P1"), (mapping.Value.LisPatientId, mapping.Value.LisPatientHisCode));
    }

    [Fact]
    public async Task Patient_create_again_answers_existing_id_and_creates_nothing()
    {
        var service = Get<IAntiCorruptionPatientService>();
        var input = new ExternalPatientDto { ExternalPatientId = Guid.NewGuid(), ExternalPatientCode = "P1", Name = "Pat" };
        var first = await service.CreatePatientAsync(input);

        // A second create with the same input answers the first patient's LIS id and adds no
        // patient.
        var again = await service.CreatePatientAsync(input);

        Assert.Equal(first.Value.LisPatientId, again.Value.LisPatientId);
        Assert.Single(Lis.Patients);
    }

    [Fact]
    public async Task Patient_update_changes_lis_patient()
    {
        var service = Get<IAntiCorruptionPatientService>();
        var externalId = Guid.NewGuid();
        await service.CreatePatientAsync(new ExternalPatientDto { ExternalPatientId = externalId, ExternalPatientCode = "P1", Name = "Pat" });

        // Update goes through the mapping made by create. The result reports the LIS id and HIS
        // code, and the name changes on the one LIS patient.
        var updated = await service.UpdatePatientAsync(new ExternalPatientDto { ExternalPatientId = externalId, ExternalPatientCode = "P1", Name = "Patricia" });

        Assert.Equal((Lis.Patients.Single().Id, "P1"), (updated.Value.PatientId, updated.Value.HISCode));
        Assert.Equal("Patricia", Lis.Patients.Single().Name);
    }

    [Fact]
    public async Task Patient_update_without_mapping_finds_by_his_code_and_maps_else_fails()
    {
        var service = Get<IAntiCorruptionPatientService>();
        var lisId = AddLisPatient("P7");
        var externalId = Guid.NewGuid();

        // With no mapping for the external id, update matches the LIS patient whose HIS code
        // equals ExternalPatientCode and adds a mapping to it. "P8" matches no patient and fails
        // with PatientNotFound naming that code.
        var updated = await service.UpdatePatientAsync(new ExternalPatientDto { ExternalPatientId = externalId, ExternalPatientCode = "P7", Name = "Pat" });
        var unknown = await service.UpdatePatientAsync(new ExternalPatientDto { ExternalPatientId = Guid.NewGuid(), ExternalPatientCode = "P8", Name = "Pat" });

        Assert.True(updated.IsSuccess);
        Assert.Equal(lisId, (await Get<IPatientMappingManager>().GetByExternalPatientIdAsync(externalId)).Value.LisPatientId);
        Assert.Equal(Text("Patient:PatientNotFound", "P8"), unknown.Errors.Single().Message);
    }

    [Fact]
    public async Task Get_all_glab_patient_ids_lists_lis_patients()
    {
        // Two patients are added directly, and the result must list their ids in this same order.
        var ids = new[] { AddLisPatient("P1"), AddLisPatient("P2") };

        var result = await Get<IAntiCorruptionPatientService>().GetAllGlabPatientIdsAsync();

        Assert.Equal(ids, result.Value);
    }

    [Fact]
    public async Task Get_patient_his_code_answers_code_and_fails_for_unknown_id()
    {
        var service = Get<IAntiCorruptionPatientService>();
        var lisId = AddLisPatient("P1");

        Assert.Equal("P1", (await service.GetPatientHISCodeAsync(lisId)).Value);
        // Here the not-found message takes the LIS id, where the update path gave it the HIS code.
        Assert.Equal(Text("Patient:PatientNotFound", 99), (await service.GetPatientHISCodeAsync(99)).Errors.Single().Message);
    }

    [Fact]
    public async Task Patient_mapping_create_stores_his_code_and_lookups_find_it()
    {
        var service = Get<IPatientMappingAppService>();
        var lisId = AddLisPatient("H1");
        var externalId = Guid.NewGuid();

        // The DTO carries no HIS code; it is filled from the LIS patient. The mapping therefore
        // stores "H1" even though the external code is "P1".
        var created = await service.CreatePatientMappingAsync(new CreatePatientMappingDto { ExternalPatientId = externalId, ExternalPatientCode = "P1", LisPatientId = lisId });
        // The mapping's row id is found through the manager by LIS id.
        var mappingId = (await Get<IPatientMappingManager>().GetByLisPatientIdAsync(lisId)).Value.Id;

        Assert.True(created.Value);
        // Every lookup answers the same external id, LIS id and HIS code, whether it searches by
        // row id, external id, external code or LIS id.
        foreach (var found in new[] { await service.GetAsync(mappingId), await service.GetByExternalPatientIdAsync(externalId), await service.GetByExternalPatientCodeAsync("P1"), await service.GetByLisPatientIdAsync(lisId) })
            Assert.Equal((externalId, lisId, "H1"), (found.Value.ExternalPatientId, found.Value.LisPatientId, found.Value.LisPatientHisCode));
        Assert.Equal("P1", Assert.Single((await service.GetListAsync()).Value).ExternalPatientCode);
        Assert.Equal(externalId, Assert.Single((await service.GetMappedExternalPatientIdsAsync()).Value));
    }

    [Fact]
    public async Task Patient_mapping_create_fails_for_unknown_lis_patient()
    {
        var service = Get<IPatientMappingAppService>();

        // LIS patient 42 does not exist, so creation fails with PatientNotFound for 42 and no
        // mapping is stored.
        var created = await service.CreatePatientMappingAsync(new CreatePatientMappingDto { ExternalPatientId = Guid.NewGuid(), ExternalPatientCode = "P1", LisPatientId = 42 });

        Assert.Equal(Text("Patient:PatientNotFound", 42), created.Errors.Single().Message);
        Assert.Empty((await service.GetListAsync()).Value);
    }

    [Fact]
    public async Task User_create_adds_lis_user_and_mapping_and_again_answers_existing_id()
    {
        var externalId = Guid.NewGuid();

        var lisId = await CreateUserAsync(externalId);
        // A second create for the same external id answers the first LIS user id.
        var again = await CreateUserAsync(externalId);

        var user = Lis.Users.Single(u => u.Id == lisId);
        // User name comes from ExternalUserCode and Name from Name.
        Assert.Equal(("u.one", "User One"), (user.UserName, user.Name));
        Assert.Equal(lisId, again);
        // There are two LIS users in all: the one present before the test and the one created
        // here. The repeat added none.
        Assert.Equal(2, Lis.Users.Count);
        Assert.Equal(lisId, (await Get<IUserMappingManager>().GetByExternalUserIdAsync(externalId)).Value.LisUserId);
    }

    [Fact]
    public async Task User_update_changes_lis_user()
    {
        var externalId = Guid.NewGuid();
        var lisId = await CreateUserAsync(externalId);

        // Update rewrites user name and name on the mapped LIS user and answers its LIS id.
        var updated = await Get<IAntiCorruptionUserService>().UpdateUserAsync(new ExternalUpdateUserDto { ExternalUserId = externalId, ExternalUserCode = "u.two", Name = "User Two" });

        Assert.Equal(lisId, updated.Value.LisUserId);
        Assert.Equal(("u.two", "User Two"), (Lis.Users.Single(u => u.Id == lisId).UserName, Lis.Users.Single(u => u.Id == lisId).Name));
    }

    [Fact]
    public async Task User_update_without_mapping_finds_by_user_name_and_maps_else_fails()
    {
        var service = Get<IAntiCorruptionUserService>();
        // A LIS user with no mapping, whose user name matches the external code used below.
        var user = new User { Id = Lis.NewId<User>(), UserName = "lab.one", Name = "Lab" };
        Lis.Users.Add(user);
        var externalId = Guid.NewGuid();

        // Without a mapping, the user is found by a UserName equal to ExternalUserCode and then
        // mapped. "nobody" matches no user and fails with UserNotFound naming the code.
        var updated = await service.UpdateUserAsync(new ExternalUpdateUserDto { ExternalUserId = externalId, ExternalUserCode = "lab.one", Name = "Lab One" });
        var unknown = await service.UpdateUserAsync(new ExternalUpdateUserDto { ExternalUserId = Guid.NewGuid(), ExternalUserCode = "nobody", Name = "X" });

        Assert.Equal(user.Id, updated.Value.LisUserId);
        Assert.Equal(user.Id, (await Get<IUserMappingManager>().GetByExternalUserIdAsync(externalId)).Value.LisUserId);
        Assert.Equal(Text("User:UserNotFound", "nobody"), unknown.Errors.Single().Message);
    }

    [Fact]
    public async Task Update_status_sets_lis_user_is_active()
    {
        var externalId = Guid.NewGuid();
        var lisId = await CreateUserAsync(externalId);

        // The status call takes the external id and the new active flag; false turns IsActive off
        // on the mapped user.
        var result = await Get<IAntiCorruptionUserService>().UpdateStatusAsync(externalId, false);

        Assert.True(result.IsSuccess);
        Assert.False(Lis.Users.Single(u => u.Id == lisId).IsActive);
    }

    [Fact]
    public async Task Update_branch_replaces_branch_ids_with_mapped_lis_ids_and_an_unmapped_one_changes_nothing()
    {
        var externalUserId = Guid.NewGuid();
        var lisId = await CreateUserAsync(externalUserId);
        var branches = new[] { Guid.NewGuid(), Guid.NewGuid() };
        // Two LIS branches are created, each mapped by its code and new LIS id from one of the
        // external ids in branches.
        for (var i = 0; i < branches.Length; i++)
        {
            var branch = new HospitalBranch { Id = Lis.NewId<HospitalBranch>(), Name = $"B{i}", Code = $"B{i}" };
            Lis.HospitalBranches.Add(branch);
            await Get<IBranchMappingService>().CreateAsync(new CreateBranchMappingDto { ExternalBranchId = branches[i], ExternalBranchCode = branch.Code, LisBranchId = branch.Id });
        }
        var service = Get<IAntiCorruptionUserService>();

        // The first call names both mapped external branches and sets the user's BranchIds to
        // their LIS ids. The second names one mapped and one unmapped branch.
        var updated = await service.UpdateBranchToGlabUserAsync(new UpdateBranchToGlabUser { ExternalUserId = externalUserId, BranchIds = branches.ToList() });
        var unmapped = await service.UpdateBranchToGlabUserAsync(new UpdateBranchToGlabUser { ExternalUserId = externalUserId, BranchIds = [branches[0], Guid.NewGuid()] });

        Assert.True(updated.IsSuccess);
        Assert.False(unmapped.IsSuccess);
        // After both calls, BranchIds still holds both LIS ids rather than just the first, so the
        // failed call changed nothing. The comparison is against every LIS branch, so it also
        // needs the two added here to be the only ones.
        Assert.Equal(Lis.HospitalBranches.Select(b => b.Id), Lis.Users.Single(u => u.Id == lisId).BranchIds);
    }

    [Fact]
    public async Task Get_all_glab_user_ids_lists_lis_users()
    {
        var lisId = await CreateUserAsync(Guid.NewGuid());

        var result = await Get<IAntiCorruptionUserService>().GetAllGlabUserIdsAsync();

        // The result lists every LIS user id in the order Lis.Users holds them, the pre-existing
        // user included.
        Assert.Equal(Lis.Users.Select(u => u.Id), result.Value);
        Assert.Contains(lisId, result.Value);
    }
}

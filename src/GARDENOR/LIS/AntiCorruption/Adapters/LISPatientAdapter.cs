/*
 * Creates, updates and reads LIS patients. Updates and HIS code reads share Find, which turns a
 * missing patient into a failed Result with a localized message.
 */
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.Entities;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

public class LISPatientAdapter : LISAdapterBase, ILISPatientAdapter, ITransientDependency
{
    public LISPatientAdapter(IUnitOfWork unitOfWork, IStringLocalizer<AntiCorruptionResource> localizer) : base(unitOfWork, localizer)
    {
    }

    /// <summary>Adds the patient and writes its new id back into the DTO.</summary>
    public Task<Result<int>> CreatePatientAsync(PatientDTO patientDto, CancellationToken cancellationToken = default)
    {
        patientDto.PatientId = UnitOfWork.NewId<Patient>();
        UnitOfWork.Patients.Add(new Patient { Id = patientDto.PatientId, Name = patientDto.Name, HISCode = patientDto.HISCode });
        return Task.FromResult(Result.Ok(patientDto.PatientId));
    }

    public Task<Result<int>> UpdatePatientAsync(PatientDTO patientDto, CancellationToken cancellationToken = default)
    {
        // Fields change only when Find succeeded; otherwise its failure passes through Map
        // unchanged.
        var patient = Find(patientDto.PatientId);
        if (patient.IsSuccess)
        {
            patient.Value.Name = patientDto.Name;
            patient.Value.HISCode = patientDto.HISCode;
        }

        // On success the result is the patient's id, the same id that was passed in.
        return Task.FromResult(patient.Map(p => p.Id));
    }

    /// <summary>
    /// Returns every patient id in the LIS, in collection order.
    /// </summary>
    public Task<Result<List<int>>> GetAllPatientIdsAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(Result.Ok(UnitOfWork.Patients.Select(p => p.Id).ToList()));

    /// <summary>
    /// A patient without a HIS code yields an empty string, and an unknown patient yields the Find
    /// failure.
    /// </summary>
    public Task<Result<string>> GetPatientHISCodeAsync(int patientId, CancellationToken cancellationToken = default) =>
        Task.FromResult(Find(patientId).Map(p => p.HISCode ?? string.Empty));

    private Result<Patient> Find(int patientId)
    {
        var patient = UnitOfWork.Patients.FirstOrDefault(p => p.Id == patientId);
        return patient is null ? Result.Fail<Patient>(Localizer["Patient:PatientNotFound", patientId]) : Result.Ok(patient);
    }
}

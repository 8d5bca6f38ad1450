/*
 * Creates and updates LIS doctors in the unit of work, copying name and code from the DTO.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.Entities;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

/// <summary>Writes doctors to the LIS. A missing doctor is answered as a status, which the doctor translator turns into a failure.</summary>
public class LISDoctorAdapter : LISAdapterBase, ILISDoctorAdapter, ITransientDependency
{
    public LISDoctorAdapter(IUnitOfWork unitOfWork, IStringLocalizer<AntiCorruptionResource> localizer) : base(unitOfWork, localizer)
    {
    }

    public Task<Result<RegisterDoctorStatus>> CreateDoctorAsync(DoctorDTO doctorDto, CancellationToken cancellationToken = default)
    {
        // The id is written into the DTO first, so the new entity and the caller both see it; the
        // result itself carries only the status.
        doctorDto.DoctorId = UnitOfWork.NewId<Doctor>();
        UnitOfWork.Doctors.Add(new Doctor { Id = doctorDto.DoctorId, Name = doctorDto.Name, Code = doctorDto.Code });
        return Task.FromResult(Result.Ok(RegisterDoctorStatus.Created));
    }

    public Task<Result<RegisterDoctorStatus>> UpdateDoctorAsync(DoctorDTO doctorDto, CancellationToken cancellationToken = default)
    {
        // The DTO's DoctorId picks the doctor to update.
        var doctor = UnitOfWork.Doctors.FirstOrDefault(d => d.Id == doctorDto.DoctorId);
        // A missing doctor still yields an Ok result, carrying DoctorNotFound.
        if (doctor is null)
            return Task.FromResult(Result.Ok(RegisterDoctorStatus.DoctorNotFound));

        doctor.Name = doctorDto.Name;
        doctor.Code = doctorDto.Code;
        return Task.FromResult(Result.Ok(RegisterDoctorStatus.Updated));
    }
}

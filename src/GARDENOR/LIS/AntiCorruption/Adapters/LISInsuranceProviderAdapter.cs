/*
 * Creates and updates LIS insurance companies from external insurance provider data, storing the
 * external provider code as the company code.
 */
using CureMedLISv2.Data.Entities;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs.InsuranceProviderMapping;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

public class LISInsuranceProviderAdapter : LISAdapterBase, ILISInsuranceProviderAdapter, ITransientDependency
{
    public LISInsuranceProviderAdapter(IUnitOfWork unitOfWork, IStringLocalizer<AntiCorruptionResource> localizer) : base(unitOfWork, localizer)
    {
    }

    public Task<Result<int>> CreateInsuranceCompanyAsync(ExternalInsuranceProviderDto externalDto, CancellationToken cancellationToken = default)
    {
        // The new company's id comes from the unit of work's NewId and is returned as the result.
        var company = new InsuranceCompany
        {
            Id = UnitOfWork.NewId<InsuranceCompany>(),
            Name = externalDto.Name,
            Code = externalDto.ExternalInsuranceProviderCode
        };
        UnitOfWork.InsuranceCompanies.Add(company);
        return Task.FromResult(Result.Ok(company.Id));
    }

    public Task<Result> UpdateInsuranceCompanyAsync(ExternalInsuranceProviderDto externalDto, int lisInsuranceCompanyId, CancellationToken cancellationToken = default)
    {
        // The update targets the LIS id passed in, not any value on the external DTO; an unknown
        // id fails with a localized message.
        var company = UnitOfWork.InsuranceCompanies.FirstOrDefault(c => c.Id == lisInsuranceCompanyId);
        if (company == null)
            return Task.FromResult(Result.Fail(Localizer["InsuranceProvider:InsuranceCompanyNotFound", lisInsuranceCompanyId]));

        // Name and code are both overwritten on every update.
        company.Name = externalDto.Name;
        company.Code = externalDto.ExternalInsuranceProviderCode;
        return Task.FromResult(Result.Ok());
    }
}

/*
 * Declares access to mappings between an external insurance provider and a LIS insurance company;
 * InsuranceProviderMappingManager implements it, taking GetAsync and GetQueryableAsync from
 * MappingManagerBase and the rest from its own members.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.InsuranceProviderMapping;
using GARDENOR.LIS.AntiCorruption.Entities;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public interface IInsuranceProviderMappingManager
{
    Task<Result<InsuranceProviderMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<Result<InsuranceProviderMappingEntity>> GetByExternalInsuranceProviderIdAsync(Guid externalInsuranceProviderId, CancellationToken cancellationToken = default);

    Task<Result<InsuranceProviderMappingEntity>> GetByExternalInsuranceProviderCodeAsync(string externalInsuranceProviderCode, CancellationToken cancellationToken = default);

    Task<Result<InsuranceProviderMappingEntity>> GetByLisInsuranceCompanyIdAsync(int lisInsuranceCompanyId, CancellationToken cancellationToken = default);

    Task<IQueryable<InsuranceProviderMappingEntity>> GetQueryableAsync();

    Task<Result<InsuranceProviderMappingEntity>> CreateAsync(CreateInsuranceProviderMappingArgs args, CancellationToken cancellationToken = default);

    /// <summary>
    /// In that implementation only the external provider code is updated; the external id and LIS
    /// company id stay as created.
    /// </summary>
    Task<Result<InsuranceProviderMappingEntity>> UpdateAsync(Guid id, UpdateInsuranceProviderMappingArgs args, CancellationToken cancellationToken = default);
}

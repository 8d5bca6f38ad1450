/*
 * Declares application access to branch mappings: creation, a full list, and single lookups by
 * external Guid, external code or LIS branch id, each wrapped in ResultDto.
 */
using GARDENOR.LIS.AntiCorruption.DTOs.BranchMapping;
using Volo.Abp.Application.Services;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Services;

public interface IBranchMappingService : IApplicationService
{
    Task<ResultDto> CreateAsync(CreateBranchMappingDto input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the same external branch Guid as GetByExternalBranchIdAsync and returns the same DTO
    /// type; the signature alone does not distinguish the two.
    /// </summary>
    Task<ResultDto<BranchMappingDto>> GetExternalBranchAsync(Guid externalBranchId, CancellationToken cancellationToken = default);

    Task<ResultDto<List<BranchMappingDto>>> GetListAsync(CancellationToken cancellationToken = default);

    Task<ResultDto<BranchMappingDto>> GetByExternalBranchIdAsync(Guid externalBranchId, CancellationToken cancellationToken = default);

    Task<ResultDto<BranchMappingDto>> GetByExternalBranchCodeAsync(string externalBranchCode, CancellationToken cancellationToken = default);

    Task<ResultDto<BranchMappingDto>> GetByLisBranchIdAsync(int lisBranchId, CancellationToken cancellationToken = default);
}

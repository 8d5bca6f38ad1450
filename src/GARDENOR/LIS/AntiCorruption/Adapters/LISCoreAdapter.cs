using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

public class LISCoreAdapter : LISAdapterBase, ILISCoreAdapter, ITransientDependency
{
    public LISCoreAdapter(IUnitOfWork unitOfWork) : base(unitOfWork)
    {
    }

    public Task<Result<RegisterVisitStatus>> CreateVisitAsync(AddVisitDTO addVisitDto, CancellationToken cancellationToken = default) => throw new NotImplementedException();

    public Task<Result> AddVisitAnalysesAsync(long visitId, int pricePlanId, List<AnalysisWithCountDTO> analyses) => throw new NotImplementedException();

    public Task<List<string>> GetSampleIdAsync(long visitId, CancellationToken cancellationToken = default) => throw new NotImplementedException();

    public Task<RegisterVisitStatus> CancelVisitAnalysisAsync(CancelVisitAnalysisDTO cancelVisitAnalysisDto) => throw new NotImplementedException();

    public Task<bool> SuspendVisitAsync(long visitId, List<string> analysisCodes, CancellationToken cancellationToken = default) => throw new NotImplementedException();

    public Task<ResultVisitTimeLogDTO?> GetResultVisitTimeLogAsync(long visitId, CancellationToken cancellationToken = default) => throw new NotImplementedException();

    public Task<bool> CheckServiceValidityAsync(int analysisId, int pricePlanId, CancellationToken cancellationToken = default) => throw new NotImplementedException();

    public Task<Result> CollectMoneyAsync(CollectMoneyDTO collectMoneyDto) => throw new NotImplementedException();

    public Task<Result<List<VisitAnalysisReportDataDTO>>> GetVisitAnalysisReportDataAsync(long visitId, List<int> analysisIds) => throw new NotImplementedException();
}

// Stand-in for the lab information system (LIS) that the adapters write to: the DTOs and enums the
// code names, and IUnitOfWork over plain in-memory tables. One instance serves the running host;
// it starts with the LIS's default price plan and its system user. Nothing here enters results
// (lab instruments do that in a real LIS), so Result and Unit stay empty until something sets them.
using CureMedLISv2.Data.Entities;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using ElmeRenLISv2.Common;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;

namespace CureMedLISv2.Common
{
    public enum RegisterDoctorStatus
    {
        Created,
        Updated,
        DoctorNotFound
    }

    public enum RegisterVisitStatus
    {
        Ok,
        PatientNotFound,
        BranchNotFound,
        AnalysisNotFound,
        VisitNotFound,
        Exception
    }
}

namespace CureMedLISv2.Common.CommonViewModels
{
    public class AnalysisDTO
    {
        public int AnalysisId { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Code { get; set; } = string.Empty;

        public List<int> ChildAnalysisIds { get; set; } = new();
    }
}

namespace CureMedLISv2.Common.DTO
{
    public class DoctorDTO
    {
        public int DoctorId { get; set; }

        public string Name { get; set; } = string.Empty;

        public string? Code { get; set; }
    }

    public class PatientDTO
    {
        public int PatientId { get; set; }

        public string Name { get; set; } = string.Empty;

        public string? HISCode { get; set; }
    }

    public class UserDTO
    {
        public int UserId { get; set; }

        public string UserName { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;
    }

    public class AnalysisWithCountDTO
    {
        public int AnalysisId { get; set; }

        public int Count { get; set; } = 1;
    }

    public class AddVisitDTO
    {
        public long VisitId { get; set; }

        public string? VisitHISCode { get; set; }

        public int PatientId { get; set; }

        public int HospitalBranchId { get; set; }

        public int? DoctorId { get; set; }

        public int PricePlanId { get; set; }

        public List<AnalysisWithCountDTO> Analyses { get; set; } = new();
    }

    public class CancelVisitAnalysisDTO
    {
        public long VisitId { get; set; }

        public List<int> AnalysisIds { get; set; } = new();
    }

    public class CollectMoneyDTO
    {
        public long VisitId { get; set; }

        public decimal Amount { get; set; }
    }

    public class ResultVisitTimeLogDTO
    {
        public long VisitId { get; set; }

        public DateTime RegisteredAt { get; set; }

        public DateTime? PaidAt { get; set; }
    }

    public class VisitAnalysisReportDataDTO
    {
        public long VisitId { get; set; }

        public string VisitHISCode { get; set; } = string.Empty;

        public string PatientName { get; set; } = string.Empty;

        public string AnalysisCode { get; set; } = string.Empty;

        public string AnalysisName { get; set; } = string.Empty;

        public string SampleId { get; set; } = string.Empty;

        public VisitAnalysisStatus Status { get; set; }

        public string? Result { get; set; }

        public string? Unit { get; set; }
    }

    public class PrintResultObject
    {
        public string Title { get; set; } = string.Empty;

        public string Content { get; set; } = string.Empty;
    }
}

namespace ElmeRenLISv2.Common
{
    public enum VisitAnalysisStatus
    {
        Active,
        Suspended,
        Cancelled
    }
}

namespace ElmeRenLISv2.Common.DTO
{
    public class HospitalBranchDTO
    {
        public int HospitalBranchId { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Code { get; set; } = string.Empty;

        public int? InsuranceCompanyId { get; set; }

        public int? PricePlanId { get; set; }
    }
}

namespace CureMedLISv2.Data.Entities
{
    public class InsuranceCompany
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
    }

    public class PricePlan
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public int InsuranceCompanyId { get; set; }
        public string HospitalBranchIds { get; set; } = string.Empty;
        public bool IsDefault { get; set; }
    }

    public class AnalysisPricePlan
    {
        public int PricePlanId { get; set; }
        public int AnalysisId { get; set; }
        public decimal PatientPrice { get; set; }
        public decimal CoveragePrice { get; set; }
    }

    public class HospitalBranch
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public int? InsuranceCompanyId { get; set; }
        public int? PricePlanId { get; set; }
    }

    public class Analysis
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public List<int> ChildAnalysisIds { get; set; } = new();
    }

    public class Doctor
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Code { get; set; }
    }

    public class Patient
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? HISCode { get; set; }
    }

    public class User
    {
        public int Id { get; set; }
        public string UserName { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public bool IsActive { get; set; } = true;
        public List<int> BranchIds { get; set; } = new();
    }

    public class Visit
    {
        public long Id { get; set; }
        public string HISCode { get; set; } = string.Empty;
        public int PatientId { get; set; }
        public int HospitalBranchId { get; set; }
        public int? DoctorId { get; set; }
        public int PricePlanId { get; set; }
        public DateTime RegisteredAt { get; set; }
        public int? RegisteredBy { get; set; }
        public decimal PaidAmount { get; set; }
        public DateTime? PaidAt { get; set; }
    }

    public class VisitAnalysis
    {
        public long VisitId { get; set; }
        public int AnalysisId { get; set; }
        public int PricePlanId { get; set; }
        public decimal Price { get; set; }
        public int Count { get; set; }
        public string SampleId { get; set; } = string.Empty;
        public VisitAnalysisStatus Status { get; set; }
        public DateTime? StatusChangedAt { get; set; }
        public string? Result { get; set; }
        public string? Unit { get; set; }
    }
}

namespace CureMedLISv2.Data.EntityService.RepositoriesInterfaces
{
    public interface IUnitOfWork
    {
        List<InsuranceCompany> InsuranceCompanies { get; }
        List<PricePlan> PricePlans { get; }
        List<AnalysisPricePlan> AnalysisPricePlans { get; }
        List<HospitalBranch> HospitalBranches { get; }
        List<Analysis> Analyses { get; }
        List<Doctor> Doctors { get; }
        List<Patient> Patients { get; }
        List<User> Users { get; }
        List<Visit> Visits { get; }
        List<VisitAnalysis> VisitAnalyses { get; }

        /// <summary>The user the next writes are recorded under.</summary>
        int? CurrentUserId { get; set; }

        /// <summary>The next id of a table, counting from 1.</summary>
        int NewId<TRow>();
    }
}

namespace CureMedLISv2.Data.EntityService
{
    public class InMemoryUnitOfWork : IUnitOfWork
    {
        public const string SystemUserName = "system";

        private readonly Dictionary<Type, int> _lastIds = new();

        public InMemoryUnitOfWork()
        {
            PricePlans.Add(new PricePlan { Id = NewId<PricePlan>(), Name = "Default", Code = "DEFAULT", IsDefault = true });
            Users.Add(new User { Id = NewId<User>(), UserName = SystemUserName, Name = "System" });
        }

        public List<InsuranceCompany> InsuranceCompanies { get; } = new();
        public List<PricePlan> PricePlans { get; } = new();
        public List<AnalysisPricePlan> AnalysisPricePlans { get; } = new();
        public List<HospitalBranch> HospitalBranches { get; } = new();
        public List<Analysis> Analyses { get; } = new();
        public List<Doctor> Doctors { get; } = new();
        public List<Patient> Patients { get; } = new();
        public List<User> Users { get; } = new();
        public List<Visit> Visits { get; } = new();
        public List<VisitAnalysis> VisitAnalyses { get; } = new();

        public int? CurrentUserId { get; set; }

        public int NewId<TRow>()
        {
            _lastIds.TryGetValue(typeof(TRow), out var last);
            return _lastIds[typeof(TRow)] = last + 1;
        }
    }

    /// <summary>Registers the one in-memory LIS that the running host uses.</summary>
    public class LisStandInModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton<IUnitOfWork, InMemoryUnitOfWork>();
        }
    }
}

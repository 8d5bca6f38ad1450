/*
 * Exposes one DbSet for each of the eight mapping entities. Each property calls Set<T>() on every
 * access instead of holding a stored field. The context is built from options typed to this class,
 * and each manager shown takes it as a constructor dependency.
 */
using GARDENOR.LIS.AntiCorruption.Entities;
using Microsoft.EntityFrameworkCore;

namespace GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;

public class AntiCorruptionDbContext : DbContext
{
    public AntiCorruptionDbContext(DbContextOptions<AntiCorruptionDbContext> options)
        : base(options)
    {
    }

    public DbSet<BranchMappingEntity> BranchMappings => Set<BranchMappingEntity>();
    public DbSet<CoveragePlanMappingEntity> CoveragePlanMappings => Set<CoveragePlanMappingEntity>();
    public DbSet<DoctorMappingEntity> DoctorMappings => Set<DoctorMappingEntity>();
    public DbSet<ExternalOrderMappingEntity> ExternalOrderMappings => Set<ExternalOrderMappingEntity>();
    public DbSet<ExternalServiceMappingEntity> ExternalServiceMappings => Set<ExternalServiceMappingEntity>();
    public DbSet<InsuranceProviderMappingEntity> InsuranceProviderMappings => Set<InsuranceProviderMappingEntity>();
    public DbSet<PatientMappingEntity> PatientMappings => Set<PatientMappingEntity>();
    public DbSet<UserMappingEntity> UserMappings => Set<UserMappingEntity>();
}

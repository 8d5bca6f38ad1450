using GARDENOR.LIS.AntiCorruption.DTOs.BranchMapping;
using GARDENOR.LIS.AntiCorruption.Services;

namespace GARDENOR.LIS.AntiCorruption.Tests;

public class MappingServiceTests : AntiCorruptionTestBase
{
    [Fact]
    public async Task Branch_mapping_is_created_and_found()
    {
        var service = Get<IBranchMappingService>();
        var externalId = Guid.NewGuid();

        var created = await service.CreateAsync(new CreateBranchMappingDto { ExternalBranchId = externalId, ExternalBranchCode = "B1", LisBranchId = 3 });
        var found = await service.GetByExternalBranchIdAsync(externalId);

        Assert.True(created.IsSuccess);
        Assert.Equal(3, found.Value.LisBranchId);
    }
}

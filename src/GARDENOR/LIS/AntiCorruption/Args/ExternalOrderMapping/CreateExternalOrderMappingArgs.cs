/*
 * Carries the values ExternalOrderMappingManager.CreateAsync copies into a new order mapping; that
 * manager sets the tenant and creation time itself.
 */
namespace GARDENOR.LIS.AntiCorruption.Args.ExternalOrderMapping;

public class CreateExternalOrderMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalOrderId { get; set; }
    public string ExternalOrderCode { get; set; } = string.Empty;
    public long LisVisitId { get; set; }
    public string LisVisitHisCode { get; set; } = string.Empty;
}

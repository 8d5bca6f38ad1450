/*
 * Carries the new mapping's Id and the external user id and code together with the Lis user id
 * they link to.
 */
namespace GARDENOR.LIS.AntiCorruption.Args.UserMapping;

public class CreateUserMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalUserId { get; set; }
    public string ExternalUserCode { get; set; } = string.Empty;
    public int LisUserId { get; set; }
}

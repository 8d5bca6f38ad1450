/*
 * Describes a user mapping; the read type extends the create fields with the mapping's own Id.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs.UserMapping;

public class ExternalCreateUserMappingDto
{
    public Guid ExternalUserId { get; set; }

    public string ExternalUserCode { get; set; } = string.Empty;

    public int LisUserId { get; set; }
}

public class UserMappingDto : ExternalCreateUserMappingDto
{
    public Guid Id { get; set; }
}

/*
 * Holds user payloads: create and update requests with the same fields, a result linking an
 * external user to a Lis user id, and UpdateBranchToGlabUser, which pairs an external user with a
 * list of branch ids.
 */
namespace GARDENOR.LIS.AntiCorruption.DTOs;

public class ExternalCreateUserDto
{
    public Guid ExternalUserId { get; set; }

    public string ExternalUserCode { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;
}

public class ExternalUpdateUserDto : ExternalCreateUserDto
{
}

public class UserResultDto
{
    public Guid ExternalUserId { get; set; }

    public string ExternalUserCode { get; set; } = string.Empty;

    public int LisUserId { get; set; }
}

public class UpdateBranchToGlabUser
{
    public Guid ExternalUserId { get; set; }

    /// <summary>
    /// Starts as an empty list, so an object built without branches holds an empty list rather than
    /// null.
    /// </summary>
    public List<Guid> BranchIds { get; set; } = new();
}

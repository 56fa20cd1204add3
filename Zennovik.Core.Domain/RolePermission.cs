namespace Zennovik.Core.Domain;

/// <summary>
/// Grants a role the AppGuard rule it names.
/// </summary>
public class RolePermission
{
    public Guid Id { get; set; }
    public Guid RoleId { get; set; }
    public Guid AppGuardId { get; set; }
}

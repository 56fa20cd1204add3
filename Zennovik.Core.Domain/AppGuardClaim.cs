namespace Zennovik.Core.Domain;

/// <summary>
/// A claim that an AppGuard rule asks for.
/// </summary>
public class AppGuardClaim
{
    public Guid Id { get; set; }
    public Guid AppGuardId { get; set; }
    public string ClaimType { get; set; }
    public string ClaimValue { get; set; }
}

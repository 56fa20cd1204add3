/*
 * Transfer shapes of AppGuard and AppGuardClaim, each repeating its entity's properties one for
 * one. The example builds an AppGuardModel from a found Dto to update a rule, and the tests pass
 * AppGuardClaimModel to create and update claims.
 */
namespace Zennovik.Core.Domain.Models;

public class AppGuardDto
{
    public Guid Id { get; set; }
    public string ApplicationName { get; set; }
    public string ControllerName { get; set; }
    public string ActionName { get; set; }
    public string HttpMethod { get; set; }
}

public class AppGuardModel
{
    public Guid Id { get; set; }
    public string ApplicationName { get; set; }
    public string ControllerName { get; set; }
    public string ActionName { get; set; }
    public string HttpMethod { get; set; }
}

public class AppGuardClaimDto
{
    public Guid Id { get; set; }
    public Guid AppGuardId { get; set; }
    public string ClaimType { get; set; }
    public string ClaimValue { get; set; }
}

public class AppGuardClaimModel
{
    public Guid Id { get; set; }
    public Guid AppGuardId { get; set; }
    public string ClaimType { get; set; }
    public string ClaimValue { get; set; }
}

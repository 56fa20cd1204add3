/*
 * Operations on AppGuard rules, their claims and role permissions. FindAsync matches all four
 * route values and returns null when no rule fits. The tests show that an update with the default
 * sync flag publishes a DatabaseSync message, and that an update with sync set to false publishes
 * none.
 */
using Zennovik.Core.Domain;
using Zennovik.Core.Domain.Models;

namespace Zennovik.Core.Business.Services.Interfaces;

public interface IAppGuardService
{
    IQueryable<AppGuardDto> GetAppGuards();
    IQueryable<AppGuard> Get();
    IQueryable<AppGuardClaimDto> GetAppGuardClaims();
    Task<AppGuardDto> CreateAysnc(AppGuard appGuard);
    Task<AppGuardClaimDto> CreateClaimAysnc(AppGuardClaimModel appGuard);
    Task<bool> UpdateClaimAysnc(AppGuardClaimModel appGuard, bool sync = true);
    Task<bool> UpdateAysnc(AppGuardModel appGuard, bool sync = true);
    Task<List<RolePermission>> GetRolePermissionsAsync(Guid roleId);
    Task<List<RolePermission>> GetRolePermissionsAsync(Guid[] roleIds);
    Task<AppGuardDto> FindAsync(string applicationName, string controllerName, string action, string method);
    Task<AppGuardDto> FindByIdAsync(Guid id);
}

using Microsoft.EntityFrameworkCore;
using Zennovik.Core.Business.EntityMappings;
using Zennovik.Core.Domain;

namespace Zennovik.Core.Business.DataAccess;

/// <summary>
/// The AppGuard tables, plus every entity configuration found in the assembly of the context in use.
/// </summary>
public class BaseDbContext : DbContext
{
    public BaseDbContext(DbContextOptions options) : base(options)
    {
    }

    public DbSet<AppGuard> AppGuards { get; set; }
    public DbSet<AppGuardClaim> AppGuardClaims { get; set; }
    public DbSet<RolePermission> RolePermissions { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.AddEntityConfigurationsFromAssembly(GetType().Assembly);
    }
}

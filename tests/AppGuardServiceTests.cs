/*
 * Tests AppGuardService against the shared PostgreSQL database, with MassTransit's test harness in
 * place of a real bus. xUnit creates a new instance for each test, so each test gets its own
 * provider, one scope, and with it one service and DbContext. A random application name keeps each
 * test's rules apart from rows already in the database. Published DatabaseSync messages are read
 * back from the harness, and their JSON is deserialized to check what was sent.
 */
using MassTransit;
using MassTransit.Testing;
using Microsoft.Extensions.DependencyInjection;
using Zennovik.Core.Business.DataAccess;
using Zennovik.Core.Business.Example;
using Zennovik.Core.Business.Services.Interfaces;
using Zennovik.Core.Common;
using Zennovik.Core.Domain;
using Zennovik.Core.Domain.Contracts;
using Zennovik.Core.Domain.Enums;
using Zennovik.Core.Domain.Models;

namespace Zennovik.Core.Business.Tests;

/// <summary>
/// Through the example's registrations and MassTransit's test harness.
/// </summary>
[Collection("PostgreSQL")]
public class AppGuardServiceTests : IAsyncLifetime
{
    private readonly ServiceProvider _provider;
    private readonly IServiceScope _scope;
    private readonly IAppGuardService _service;
    private readonly ITestHarness _harness;

    public AppGuardServiceTests(PostgresFixture postgres)
    {
        // AddMassTransitTestHarness registers the bus the service publishes to, and records every
        // published message so the tests can inspect it.
        _provider = new ServiceCollection().AddBusinessServices(postgres.Configuration).AddMassTransitTestHarness().BuildServiceProvider();
        _scope = _provider.CreateScope();
        _service = _scope.ServiceProvider.GetRequiredService<IAppGuardService>();
        _harness = _provider.GetRequiredService<ITestHarness>();
    }

    /// <summary>
    /// The harness has to run before a test publishes; xUnit calls InitializeAsync after the
    /// constructor and before the test body.
    /// </summary>
    public Task InitializeAsync() => _harness.Start();

    public async Task DisposeAsync()
    {
        // The scope is released before the provider that created it.
        _scope.Dispose();
        await _provider.DisposeAsync();
    }

    /// <summary>
    /// Every rule made here shares controller Orders and method POST, so only the application and
    /// the action tell rules apart.
    /// </summary>
    private Task<AppGuardDto> Create(string application, string action) =>
        _service.CreateAysnc(new AppGuard { ApplicationName = application, ControllerName = "Orders", ActionName = action, HttpMethod = "POST" });

    [Fact]
    public async Task CreateListAndFindRules()
    {
        // A new GUID as the application name keeps this test's rules apart from rows that other
        // tests and earlier runs left behind.
        var application = Guid.NewGuid().ToString();
        var first = await Create(application, "Create");
        var second = await Create(application, "Delete");

        Assert.Equal(first.Id, (await _service.FindAsync(application, "Orders", "Create", "POST")).Id);
        Assert.Equal("Delete", (await _service.FindByIdAsync(second.Id)).ActionName);
        // The same route with GET finds nothing, because the HTTP method is part of the match; a
        // miss gives null.
        Assert.Null(await _service.FindAsync(application, "Orders", "Create", "GET"));
        // Both queryables are filtered by this test's application, so exactly the two rules
        // created above are counted.
        Assert.Equal(new[] { "Create", "Delete" },
            _service.GetAppGuards().Where(a => a.ApplicationName == application).Select(a => a.ActionName).OrderBy(a => a).ToList());
        Assert.Equal(2, _service.Get().Count(a => a.ApplicationName == application));
    }

    [Fact]
    public async Task UpdatePublishesDatabaseSyncOnlyWhenAsked()
    {
        var application = Guid.NewGuid().ToString();
        var created = await Create(application, "Create");
        var model = new AppGuardModel { Id = created.Id, ApplicationName = application, ControllerName = "Orders", ActionName = "Edit", HttpMethod = "PUT" };

        // With sync set to false, the change is saved but no message is published. Creating the
        // rule published nothing either.
        Assert.True(await _service.UpdateAysnc(model, false));
        Assert.False(await _harness.Published.Any<DatabaseSync>());

        // This second update uses the default sync of true. It is the only publish in the test, so
        // Single expects exactly one message.
        model.HttpMethod = "PATCH";
        Assert.True(await _service.UpdateAysnc(model));
        var sync = _harness.Published.Select<DatabaseSync>().Single().Context.Message;
        Assert.Equal(DBOperationType.Update, sync.OperationType);
        // Type.GetType resolves DbEntityType here even though AppGuard lives in another assembly,
        // so the name must be assembly-qualified.
        Assert.Equal(typeof(AppGuard), Type.GetType(sync.DbEntityType));
        Assert.False(sync.IsEntityList);
        // The message carries the updated entity as JSON, so the new method PATCH is in it.
        Assert.Equal("PATCH", sync.Entity.Deserialize<AppGuard>(true).HttpMethod);
        // ActionName Edit came from the first, unpublished update and is still stored.
        Assert.Equal("Edit", (await _service.FindByIdAsync(created.Id)).ActionName);
    }

    [Fact]
    public async Task ClaimsCreateListUpdateAndPublish()
    {
        var rule = await Create(Guid.NewGuid().ToString(), "Create");
        var claim = await _service.CreateClaimAysnc(new AppGuardClaimModel { AppGuardId = rule.Id, ClaimType = "role", ClaimValue = "admin" });
        // The claim was created from a model with no Id, and it gets a new, non-empty one.
        Assert.NotEqual(Guid.Empty, claim.Id);
        Assert.Equal("admin", _service.GetAppGuardClaims().Single(c => c.AppGuardId == rule.Id).ClaimValue);

        Assert.True(await _service.UpdateClaimAysnc(new AppGuardClaimModel { Id = claim.Id, AppGuardId = rule.Id, ClaimType = "role", ClaimValue = "editor" }));

        // A new scope has its own DbContext, so this read comes from the database and not from
        // entities the first context already tracks.
        using var scope = _provider.CreateScope();
        var fresh = scope.ServiceProvider.GetRequiredService<IAppGuardService>();
        Assert.Equal("editor", fresh.GetAppGuardClaims().Single(c => c.Id == claim.Id).ClaimValue);
        // Only the claim update published, so Single holds, and its entity is the updated claim.
        var sync = _harness.Published.Select<DatabaseSync>().Single().Context.Message;
        Assert.Equal(typeof(AppGuardClaim), Type.GetType(sync.DbEntityType));
        Assert.Equal("editor", sync.Entity.Deserialize<AppGuardClaim>(true).ClaimValue);
    }

    [Fact]
    public async Task RolePermissionsOfOneRoleOrSeveral()
    {
        var (admin, editor, guest) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        // The permissions are written directly through the test scope's DbContext; their
        // AppGuardId values point to no rule, and the queries below filter only by role.
        var context = _scope.ServiceProvider.GetRequiredService<BaseDbContext>();
        context.RolePermissions.AddRange(
            new RolePermission { RoleId = admin, AppGuardId = Guid.NewGuid() },
            new RolePermission { RoleId = admin, AppGuardId = Guid.NewGuid() },
            new RolePermission { RoleId = editor, AppGuardId = Guid.NewGuid() },
            new RolePermission { RoleId = guest, AppGuardId = Guid.NewGuid() });
        await context.SaveChangesAsync();

        Assert.Equal(2, (await _service.GetRolePermissionsAsync(admin)).Count);
        // The array overload returns the rows of all the given roles: 2 for admin plus 1 for
        // editor gives 3, with guest left out.
        var several = await _service.GetRolePermissionsAsync(new[] { admin, editor });
        Assert.Equal(3, several.Count);
        Assert.DoesNotContain(several, p => p.RoleId == guest);
        // An empty role array gives an empty list rather than an error.
        Assert.Empty(await _service.GetRolePermissionsAsync(Array.Empty<Guid>()));
    }
}

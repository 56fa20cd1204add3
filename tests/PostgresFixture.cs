using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Zennovik.Core.Business.DataAccess;
using Zennovik.Core.Business.Example;

namespace Zennovik.Core.Business.Tests;

/// <summary>
/// The PostgreSQL that with-postgres.sh starts, with the AppGuard schema created before any test
/// adds tables of its own (EnsureCreated does nothing once the database holds a table).
/// </summary>
public class PostgresFixture
{
    public IConfiguration Configuration { get; } = new ConfigurationBuilder().AddEnvironmentVariables().Build();

    public PostgresFixture()
    {
        using var provider = new ServiceCollection().AddBusinessServices(Configuration).BuildServiceProvider();
        using var scope = provider.CreateScope();
        scope.ServiceProvider.GetRequiredService<BaseDbContext>().Database.EnsureCreated();
    }
}

[CollectionDefinition("PostgreSQL")]
public class PostgresCollection : ICollectionFixture<PostgresFixture>
{
}

/*
 * Runs one AppGuard rule through the services from the command line. It creates the rule from the
 * four arguments, finds it by the same values, updates it with the method upper-cased, reads it
 * back by id and counts the rows with raw SQL. All the calls share one scope, and so one
 * DbContext.
 */
using MassTransit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Zennovik.Core.Business.DataAccess;
using Zennovik.Core.Business.Example;
using Zennovik.Core.Business.Services.Interfaces;
using Zennovik.Core.Domain;
using Zennovik.Core.Domain.Models;

if (args.Length != 4)
{
    Console.Error.WriteLine("usage: example <application> <controller> <action> <http-method>");
    return 1;
}

var configuration = new ConfigurationBuilder().AddEnvironmentVariables().Build();
var services = new ServiceCollection().AddBusinessServices(configuration);
services.AddMassTransit(x => x.UsingInMemory());

await using var provider = services.BuildServiceProvider();
var bus = provider.GetRequiredService<IBusControl>();
await bus.StartAsync();

using (var scope = provider.CreateScope())
{
    // EnsureCreated builds the schema only when the database has no tables yet.
    scope.ServiceProvider.GetRequiredService<BaseDbContext>().Database.EnsureCreated();
    var appGuards = scope.ServiceProvider.GetRequiredService<IAppGuardService>();
    var rawSql = scope.ServiceProvider.GetRequiredService<IRawSqlService>();

    var created = await appGuards.CreateAysnc(new AppGuard { ApplicationName = args[0], ControllerName = args[1], ActionName = args[2], HttpMethod = args[3] });
    Console.WriteLine($"created: {JsonConvert.SerializeObject(created)}");

    var found = await appGuards.FindAsync(args[0], args[1], args[2], args[3]);
    Console.WriteLine($"found:   {JsonConvert.SerializeObject(found)}");

    // Upper-casing makes the update visible when the method was given in lower case: "post" is
    // saved back as "POST".
    var model = new AppGuardModel { Id = found.Id, ApplicationName = found.ApplicationName, ControllerName = found.ControllerName, ActionName = found.ActionName, HttpMethod = found.HttpMethod.ToUpperInvariant() };
    var updated = await appGuards.UpdateAysnc(model);
    Console.WriteLine($"updated: {updated} {JsonConvert.SerializeObject(await appGuards.FindByIdAsync(found.Id))}");

    // The table name is quoted because PostgreSQL folds unquoted names to lower case, and EF Core
    // names the table AppGuards after the DbSet.
    var count = await rawSql.ExecuteScalarAsync<long>("SELECT COUNT(*) FROM \"AppGuards\"");
    Console.WriteLine($"rules:   {count}");
}

await bus.StopAsync();
return 0;

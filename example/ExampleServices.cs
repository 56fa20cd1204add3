/*
 * Wires the data, mapping and service layers into a service collection for the example and the
 * tests: a BaseDbContext on Npgsql, one repository per entity type and scope, the AutoMapper
 * profiles in BaseMapperProfile's assembly, and scoped AppGuard and raw SQL services. The caller
 * adds the bus.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Zennovik.Core.Business.DataAccess;
using Zennovik.Core.Business.Mapping;
using Zennovik.Core.Business.Services;
using Zennovik.Core.Business.Services.Interfaces;

namespace Zennovik.Core.Business.Example;

/// <summary>
/// Registers the library's classes as a caller's service does; the caller adds its MassTransit bus.
/// </summary>
public static class ExampleServices
{
    public static IServiceCollection AddBusinessServices(this IServiceCollection services, IConfiguration configuration)
    {
        // Each part of the connection string comes from one configuration key; a missing key reads
        // as null, and interpolation writes that as an empty value.
        var connectionString = $"Host={configuration["POSTGRES_HOST"]};Port={configuration["POSTGRES_PORT"]};Database={configuration["PG_MICROSERVICE_DB_NAME"]};Username={configuration["PG_MICROSERVICE_DB_USER"]};Password={configuration["PG_MICROSERVICE_DB_PASS"]}";

        return services
            .AddSingleton(configuration)
            .AddDbContext<BaseDbContext>(options => options.UseNpgsql(connectionString))
            .AddScoped(typeof(IRepository<>), typeof(Repository<>))
            .AddAutoMapper(typeof(BaseMapperProfile))
            .AddScoped<IAppGuardService, AppGuardService>()
            .AddScoped<IRawSqlService, PostgresRawSqlService>();
    }
}

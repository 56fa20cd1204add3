/*
 * Unit tests of shared helpers that need no database. They cover controller-name and
 * word-splitting helpers, broker names built from a type's namespace and name, the DatabaseSync
 * and JsonStore builders, the JSON store converter, the operation collection keyed by type name,
 * the connection map, the AutoMapper profile and scanning for entity configurations. The small
 * types declared here are fixtures. Order sits in its own namespace so the broker names show how a
 * namespace becomes a prefix. Reading feeds the JSON helpers. Widget and its configuration are
 * found by the assembly scan.
 */
using AutoMapper;
using FieldDataManagement.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using My.App;
using Zennovik.Core.Business.EntityMappings;
using Zennovik.Core.Business.Mapping;
using Zennovik.Core.Domain;
using Zennovik.Core.Domain.Contracts;
using Zennovik.Core.Domain.Enums;
using Zennovik.Core.Domain.Interfaces.Serialization;

namespace My.App
{
    /// <summary>
    /// No members: only the namespace My.App and the name Order matter to the name helpers.
    /// </summary>
    public class Order
    {
    }
}

namespace Zennovik.Core.Business.Tests
{
    public class Reading
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public double Value { get; set; }
    }

    public class Widget
    {
        public string Code { get; set; }
    }

    public class WidgetConfiguration : IEntityTypeConfiguration<Widget>
    {
        public void Configure(EntityTypeBuilder<Widget> builder)
        {
            // Widget has no Id property, so EF Core would find no key by convention; only this
            // configuration sets Code as the key and widgets as the table.
            builder.ToTable("widgets").HasKey(w => w.Code);
        }
    }

    public class HelperTests
    {
        [Fact]
        public void ControllerNamesAndWords()
        {
            // The Controller suffix is dropped when present; a name without it comes back
            // unchanged.
            Assert.Equal("Home", "HomeController".GetControllerName());
            Assert.Equal("About", "About".GetControllerName());
            // Words split before each capital that starts a new word. A run of capitals stays one
            // word up to the capital that begins the next word, so "HTTPMethod" gives "HTTP
            // Method". A lower-case first word is kept as it is.
            Assert.Equal("Controller Name", "ControllerName".ConvertNameToWords());
            Assert.Equal("HTTP Method", "HTTPMethod".ConvertNameToWords());
            Assert.Equal("get HTTP Response", "getHTTPResponse".ConvertNameToWords());
        }

        [Fact]
        public void BrokerNamesKeepTheTypeAfterTheAppName()
        {
            var type = typeof(Order);
            // The namespace and the type name are kebab-cased and joined, so My.App.Order becomes
            // my-app-order. A service name goes in front, "ex-" marks an exchange, and a null
            // service name is the same as none.
            Assert.Equal("my-app-order", type.GetQueueName());
            Assert.Equal("sales-my-app-order", type.GetQueueName("Sales"));
            Assert.Equal("ex-my-app-order", type.GetExchangeName());
            Assert.Equal("ex-sales-my-app-order", type.GetExchangeName("Sales"));
            Assert.Equal("ex-my-app-order", type.GetExchangeName(null));
            // The default exchange format keeps the case and puts a colon between namespace and
            // type name.
            Assert.Equal("My.App:Order", type.GetDefaultExchangeFormat());
            // The version is appended last in lower case, so V2 adds "-v2".
            Assert.Equal("sales-my-app-order-v2", type.GetRoutingKey("Sales", "V2"));
            Assert.Equal("my-app-order", type.GetRoutingKey(null));
            Assert.Equal("orders-my-app-order", type.GetAlternateExchangeName("Orders"));
            Assert.Equal("my-app-order", type.GetDefaultAlternateExchangeName());
            // With false the result is just the type name, order, without the namespace.
            Assert.Equal("order", type.ToKebabFormat(false));
            // The user-management exchange constant is its base constant with "ex-" in front.
            Assert.Equal("ex-" + CoreConstants.APPGUARD_USER_MANAGEMENT, CoreConstants.APPGUARD_USER_MANAGEMENT_EXCHANGE);
        }

        [Fact]
        public async Task DatabaseSyncFlagsOnlyListsAsLists()
        {
            var rule = new AppGuard { Id = Guid.NewGuid(), ApplicationName = "Shop" };

            // A single entity gives IsEntityList false, and its JSON carries the entity's id.
            var single = await rule.ToDatabaseSyncObject(DBOperationType.Update);
            Assert.False(single.IsEntityList);
            Assert.Equal(DBOperationType.Update, single.OperationType);
            Assert.Equal(typeof(AppGuard), Type.GetType(single.DbEntityType));
            Assert.Contains(rule.Id.ToString(), single.Entity);

            // A list is flagged as a list: DbEntityType names the element type AppGuard, while
            // ObjectType names List<AppGuard> itself.
            var list = await new List<AppGuard> { rule }.ToDatabaseSyncObject(DBOperationType.Sync);
            Assert.True(list.IsEntityList);
            Assert.Equal(typeof(AppGuard), Type.GetType(list.DbEntityType));
            Assert.Equal(typeof(List<AppGuard>), Type.GetType(list.ObjectType));
        }

        [Fact]
        public void JsonStoreAsEntityOrModelData()
        {
            var reading = new Reading { Name = "a", Count = 2 };

            // The generic overload stores the object's JSON as entity data under the name of the
            // type argument. ModelData stays null, both flags stay false and OperationType stays
            // at its default, Sync.
            var entity = reading.ToJsonStoreObject<AggregatedData>();
            Assert.Equal(typeof(AggregatedData), Type.GetType(entity.EntityType));
            // Reading is serialized as itself, not converted to AggregatedData, so its Count
            // property appears in the JSON.
            Assert.Contains("\"Count\":2", entity.EntityData);
            Assert.Null(entity.ModelData);
            Assert.False(entity.UseModelData);
            Assert.False(entity.UseJsonStoreConverter);
            Assert.Equal(DBOperationType.Sync, entity.OperationType);

            // Called with false and true, this overload puts the same JSON into ModelData, leaves
            // EntityData null, names the source type Reading as ModelType and sets both flags.
            var model = reading.ToJsonStoreObject(typeof(AggregatedData), false, true);
            Assert.Equal(typeof(Reading), Type.GetType(model.ModelType));
            Assert.Equal(entity.EntityData, model.ModelData);
            Assert.Null(model.EntityData);
            Assert.True(model.UseModelData);
            Assert.True(model.UseJsonStoreConverter);
        }

        [Fact]
        public async Task JsonStoreConverterReadsStoredJsonBack()
        {
            IJsonStoreConverter converter = new DefaultJsonStoreConverter();
            // The JSON comes from ToJsonStoreObject, so the converter reads exactly what the store
            // helper writes.
            var json = new Reading { Name = "a", Count = 2, Value = 1.5 }.ToJsonStoreObject<Reading>().EntityData;

            var typed = converter.Deserialize<Reading>(json);
            Assert.Equal(("a", 2, 1.5), (typed.Name, typed.Count, typed.Value));
            Assert.Equal("a", ((IDictionary<string, object>)converter.Deserialize(json))["Name"]);
            Assert.Equal(2, (await converter.DeserializeAsync<Reading>(json)).Count);
            // Untyped reads give an ExpandoObject in which whole numbers are long, so Count is
            // compared with 2L, not 2.
            Assert.Equal(2L, ((IDictionary<string, object>)await converter.DeserializeAsync(json))["Count"]);

            // The synchronous reads return null for empty or null input, but the asynchronous
            // untyped read throws ArgumentNullException on the empty string. A value of the wrong
            // type throws InvalidOperationException.
            Assert.Null(converter.Deserialize(""));
            Assert.Null(converter.Deserialize<Reading>(null));
            await Assert.ThrowsAsync<ArgumentNullException>(() => converter.DeserializeAsync(""));
            Assert.Throws<InvalidOperationException>(() => converter.Deserialize<Reading>("{\"Count\":\"x\"}"));
        }

        [Fact]
        public void TypeOperationsPerTypeName()
        {
            var operations = new DefaultTypeOperationCollection();
            var first = new DefaultTypeOperation();
            operations.Add("Order", first);

            Assert.Same(first, operations["Order"]);
            // A new DefaultTypeOperation already has an EntityMapping set.
            Assert.NotNull(first.EntityMapping);
            // An unknown name reads as null, and adding a name that is already there throws
            // ArgumentException.
            Assert.Null(operations["Unknown"]);
            Assert.Throws<ArgumentException>(() => operations.Add("Order", new DefaultTypeOperation()));

            var second = new DefaultTypeOperation();
            // The indexer setter replaces the entry without adding one, so Count stays 1.
            operations["Order"] = second;
            Assert.Same(second, operations["Order"]);
            Assert.Equal(1, operations.Count);
        }

        [Fact]
        public void ConnectionIdsPerKey()
        {
            // Removing the last id of a key leaves Count at 0, and a lookup of that key returns an
            // empty sequence.
            var mapping = new ConnectionMapping<string>();
            mapping.Add("user", "c1");
            mapping.Add("user", "c2");

            Assert.Equal(new[] { "c1", "c2" }, mapping.GetConnections("user").OrderBy(c => c));
            mapping.Remove("user", "c1");
            Assert.Equal(new[] { "c2" }, mapping.GetConnections("user"));
            mapping.Remove("user", "c2");
            Assert.Equal(0, mapping.Count);
            Assert.Empty(mapping.GetConnections("user"));

            mapping.Add("user", "c3");
            mapping.Add("user", "c4");
            // Adding ids while iterating GetConnections does not throw, and the loop sees only the
            // two ids there when it began: 2 plus 2 copies gives 4.
            foreach (var connectionId in mapping.GetConnections("user"))
                mapping.Add("user", connectionId + "-copy");
            Assert.Equal(4, mapping.GetConnections("user").Count());
        }

        [Fact]
        public void AggregatedDataMapsToItsDtosAndBack()
        {
            var mapper = new ServiceCollection().AddAutoMapper(typeof(BaseMapperProfile))
                .BuildServiceProvider().GetRequiredService<IMapper>();
            // AssertConfigurationIsValid fails when any destination member of any mapping in the
            // profile has no source, not only for the mappings used below.
            mapper.ConfigurationProvider.AssertConfigurationIsValid();
            var data = new AggregatedData { Id = Guid.NewGuid(), Name = "rain", Value = 4.5 };

            Assert.Equal("rain", mapper.Map<AggregatedDataDto>(data).Name);
            // The short DTO has no Name, so only Id and Value are mapped.
            Assert.Equal(data.Id, mapper.Map<AggregatedDataShortDto>(data).Id);
            var model = mapper.Map<AggregatedDataModel>(data);
            Assert.Equal(4.5, model.Value);
            // The model maps back to the entity, so the profile covers both directions.
            Assert.Equal("rain", mapper.Map<AggregatedData>(model).Name);
        }

        [Fact]
        public void EntityConfigurationsFromAssembly()
        {
            // A bare ModelBuilder without a context: scanning the test assembly finds
            // WidgetConfiguration and applies it.
            var modelBuilder = new ModelBuilder();
            modelBuilder.AddEntityConfigurationsFromAssembly(typeof(WidgetConfiguration).Assembly);

            var widget = modelBuilder.Model.FindEntityType(typeof(Widget));
            Assert.Equal("widgets", widget.GetTableName());
            Assert.Equal("Code", widget.FindPrimaryKey().Properties.Single().Name);
        }
    }
}

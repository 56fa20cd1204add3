/*
 * Runs each IRawSqlService method against the shared PostgreSQL database. The service comes from
 * the example's registrations on the root provider, with no scope. Each test drops and recreates a
 * table of its own, so tests share no rows and a rerun starts empty. Columns are quoted to keep
 * the capitals of Item's properties, which the typed insert, update and select then match.
 */
using Microsoft.Extensions.DependencyInjection;
using Zennovik.Core.Business.Example;
using Zennovik.Core.Business.Services.Interfaces;

namespace Zennovik.Core.Business.Tests;

public class Item
{
    public int Id { get; set; }
    public string Name { get; set; }
    public decimal Price { get; set; }
}

/// <summary>
/// Each test makes its own table.
/// </summary>
[Collection("PostgreSQL")]
public class RawSqlServiceTests
{
    private readonly PostgresFixture _postgres;
    private readonly IRawSqlService _sql;

    public RawSqlServiceTests(PostgresFixture postgres)
    {
        _postgres = postgres;
        _sql = new ServiceCollection().AddBusinessServices(postgres.Configuration).BuildServiceProvider().GetRequiredService<IRawSqlService>();
    }

    private async Task CreateTable(string table)
    {
        // Two statements run in one call; the drop lets a rerun start again from an empty table.
        await _sql.ExecuteAsync($"DROP TABLE IF EXISTS {table}; CREATE TABLE {table} (\"Id\" int PRIMARY KEY, \"Name\" text, \"Price\" numeric)");
    }

    [Fact]
    public async Task SelectInsertUpdateExecuteAndScalar()
    {
        await CreateTable("crud_items");

        // The text insert binds @Id, @Name and @Price from the anonymous object, and the
        // table-name insert takes its columns from Item's properties. Each reports 1 affected row.
        Assert.Equal(1, await _sql.InsertAsync("INSERT INTO crud_items (\"Id\", \"Name\", \"Price\") VALUES (@Id, @Name, @Price)", parameters: new { Id = 1, Name = "pen", Price = 2m }));
        Assert.Equal(1, await _sql.InsertAsync("crud_items", new Item { Id = 2, Name = "ink", Price = 4m }));
        Assert.Equal(1, await _sql.UpdateAsync("UPDATE crud_items SET \"Price\" = @Price WHERE \"Id\" = @Id", new { Id = 1, Price = 3m }));
        // The filter { Id = 2 } limits the update to row 2, which takes every property of the new
        // Item.
        Assert.Equal(1, await _sql.UpdateAsync("crud_items", new Item { Id = 2, Name = "blue ink", Price = 5m }, new { Id = 2 }));

        var items = (await _sql.SelectAsync<Item>("SELECT * FROM crud_items ORDER BY \"Id\"")).ToList();
        // After the updates, row 1 costs 3 and row 2 costs 5.
        Assert.Equal(new[] { 3m, 5m }, items.Select(i => i.Price));
        // The selector is a Func, so it runs in memory on loaded Items. Sorted descending, pen
        // comes before blue ink.
        Assert.Equal(new[] { "pen", "blue ink" }, (await _sql.SelectAsync<Item, string>("crud_items", i => i.Name)).OrderByDescending(n => n));

        // Both rows gain 1, so ExecuteAsync reports 2 rows, and the sum is 4 + 6 = 10.
        Assert.Equal(2, await _sql.ExecuteAsync("UPDATE crud_items SET \"Price\" = \"Price\" + 1"));
        Assert.Equal(10m, await _sql.ExecuteScalarAsync<decimal>("SELECT SUM(\"Price\") FROM crud_items"));
    }

    [Fact]
    public async Task AggregatesWithAndWithoutFilter()
    {
        await CreateTable("aggregate_items");
        await _sql.InsertAsync("aggregate_items", new Item { Id = 1, Name = "pen", Price = 2m });
        await _sql.InsertAsync("aggregate_items", new Item { Id = 2, Name = "ink", Price = 5m });

        // Without a filter, SUM covers every row: 2 + 5 = 7, returned as an object holding a
        // decimal.
        Assert.Equal(7m, await _sql.AggregateAsync("SUM", "Price", "aggregate_items"));
        // The filter Name = pen keeps one row, and PostgreSQL's COUNT is bigint, read as long.
        Assert.Equal(1L, await _sql.AggregateAsync<long>("COUNT", "Id", "aggregate_items", new { Name = "pen" }));
        // An empty function name is rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => _sql.AggregateAsync("", "Price", "aggregate_items"));
        // The expression overload takes the column name from the selected property, Price; the MAX
        // of 2 and 5 is 5.
        Assert.Equal(5m, await _sql.AggregateAsync<Item, decimal>("MAX", i => i.Price, "aggregate_items"));
    }

    [Fact]
    public async Task TransactionCommitKeepsAndRollbackDrops()
    {
        await CreateTable("transaction_items");

        // The returned transaction brings its own open connection, which the using block disposes
        // after the commit.
        var transaction = await _sql.BeginTransactionAsync();
        using (var connection = transaction.Connection)
        {
            await _sql.ExecuteRawAsync("INSERT INTO transaction_items (\"Id\", \"Name\", \"Price\") VALUES (@Id, @Name, @Price)", new { Id = 1, Name = "pen", Price = 2m }, transaction);
            await _sql.InsertTypedAsync("transaction_items", new Item { Id = 2, Name = "ink", Price = 4m }, transaction);
            await _sql.UpdateTypedAsync("transaction_items", new Item { Id = 2, Name = "ink", Price = 6m }, new { Id = 2 }, transaction);
            // A query that runs in the same transaction sees its rows before the commit.
            Assert.Equal(2, (await _sql.QueryAsync<Item>("SELECT * FROM transaction_items", null, transaction)).Count);
            transaction.Commit();
        }

        transaction = await _sql.BeginTransactionAsync();
        using (var connection = transaction.Connection)
        {
            await _sql.InsertTypedAsync("transaction_items", new Item { Id = 3, Name = "cap", Price = 1m }, transaction);
            // Row 3 is visible inside its transaction, and the rollback below removes it.
            Assert.Equal("cap", (await _sql.QuerySingleAsync<Item>("SELECT * FROM transaction_items WHERE \"Id\" = @Id", new { Id = 3 }, transaction)).Name);
            transaction.Rollback();
        }

        // Calls without a transaction see only committed data: row 3 is gone, row 2 keeps its
        // updated price of 6, and two rows remain.
        Assert.Null(await _sql.QueryFirstOrDefaultAsync<Item>("SELECT * FROM transaction_items WHERE \"Id\" = @Id", new { Id = 3 }));
        Assert.Equal(6m, (await _sql.QuerySingleAsync<Item>("SELECT * FROM transaction_items WHERE \"Id\" = @Id", new { Id = 2 })).Price);
        // The untyped query returns a dynamic row whose members are the column names, n here;
        // COUNT is bigint, so it is cast to long.
        Assert.Equal(2L, (long)(await _sql.QuerySingleAsync("SELECT COUNT(*) AS n FROM transaction_items")).n);
        // QueryFirstOrDefault takes the first row of the ordered result, row 1, pen.
        Assert.Equal("pen", (string)(await _sql.QueryFirstOrDefaultAsync("SELECT \"Name\" FROM transaction_items ORDER BY \"Id\"")).Name);
    }

    [Fact]
    public async Task DatabaseExists()
    {
        // The database that the connection string names exists; an unknown name gives false rather
        // than an error.
        Assert.True(await _sql.DatabaseExistsAsync(_postgres.Configuration["PG_MICROSERVICE_DB_NAME"]));
        Assert.False(await _sql.DatabaseExistsAsync("no_such_database"));
    }
}

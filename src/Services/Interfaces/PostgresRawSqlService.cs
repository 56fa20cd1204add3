/*
 * Runs SQL against PostgreSQL through Dapper, over Npgsql connections built from one connection
 * string assembled at construction. The first group of methods creates a connection for each call
 * and disposes it when the call ends. The second group takes an optional IDbTransaction: with one,
 * it reuses the transaction's connection and leaves it open; without one, it opens its own
 * connection and closes it in finally. The generic insert, update and aggregate helpers build SQL
 * text from names, quote the identifiers and bind every value as a Dapper parameter.
 */
using Dapper;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Npgsql;
using System.Data;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Zennovik.Core.Business.Services.Interfaces;

public class PostgresRawSqlService : IRawSqlService
{
    private readonly string _connectionString;

    public PostgresRawSqlService(IConfiguration configuration)
    {
        // Five configuration keys supply the host, database, user, password and port. A missing
        // key is interpolated as an empty value.
        _connectionString = $"Host={configuration["POSTGRES_HOST"]};Database={configuration["PG_MICROSERVICE_DB_NAME"]};Username={configuration["PG_MICROSERVICE_DB_USER"]};Password={configuration["PG_MICROSERVICE_DB_PASS"]};Port={configuration["POSTGRES_PORT"]}";
    }

    #region Core and Extended Methods

    public async Task<IEnumerable<T>> SelectAsync<T>(string query, object parameters = null)
    {
        await using var connection = CreateConnection();
        // Dapper opens the closed connection for this call and closes it afterwards, and await
        // using then disposes it.
        return await connection.QueryAsync<T>(query, parameters);
    }

    public async Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(string tableName,
        Func<TSource, TResult> selector, object parameters = null)
    {
        var query = $"SELECT * FROM {QuoteIdentifier(tableName)}";
        await using var connection = CreateConnection();
        var entities = await connection.QueryAsync<TSource>(query, parameters);
        // QueryAsync buffers all rows, so the lazy Select runs the selector in memory whenever the
        // caller enumerates the result, after the connection is gone.
        return entities.Select(selector);
    }

    public async Task<int> InsertAsync(string query, object parameters = null)
    {
        await using var connection = CreateConnection();
        return await connection.ExecuteAsync(query, parameters);
    }

    public async Task<int> InsertAsync<T>(string tableName, T entity)
    {
        var properties = typeof(T).GetProperties();
        var columns = string.Join(", ", properties.Select(p => $"\"{p.Name}\""));
        var values = string.Join(", ", properties.Select(p => $"@{p.Name}"));
        // Every public property of T becomes a quoted column and a parameter of the same name. For
        // a T with Id and Name on table orders, the text is INSERT INTO "orders" ("Id", "Name")
        // VALUES (@Id, @Name). Quoting makes column names case-sensitive, so they must match T's
        // property names exactly.
        var query = $"INSERT INTO {QuoteIdentifier(tableName)} ({columns}) VALUES ({values})";

        await using var connection = CreateConnection();
        return await connection.ExecuteAsync(query, entity);
    }

    public async Task<int> UpdateAsync(string query, object parameters = null)
    {
        await using var connection = CreateConnection();
        return await connection.ExecuteAsync(query, parameters);
    }

    public async Task<int> UpdateAsync<T>(string tableName, T entity, object filter)
    {
        var properties = typeof(T).GetProperties();
        var columns = string.Join(", ", properties.Select(p => $"\"{p.Name}\" = @{p.Name}"));
        var conditions = string.Join(" AND ",
            filter.GetType().GetProperties().Select(p => $"\"{p.Name}\" = @{p.Name}"));

        // For an entity with Name and a filter with Id on table orders, this gives UPDATE "orders"
        // SET "Name" = @Name WHERE "Id" = @Id. Multiple filter properties are joined with AND.
        var query = $"UPDATE {QuoteIdentifier(tableName)} SET {columns} WHERE {conditions}";
        await using var connection = CreateConnection();
        // Entity and filter values go into one parameter bag. When both have a property with the
        // same name, the filter's value is bound for that name in SET and WHERE alike.
        return await connection.ExecuteAsync(query, MergeObjects(entity, filter));
    }

    public async Task<object> AggregateAsync(string functionName, string propertyName, string tableName,
        object filter = null)
    {
        // The function name cannot be quoted, so it is checked instead. For example, sum, Amount
        // and orders give SELECT sum("Amount") FROM "orders".
        var query = $"SELECT {SafeFunctionName(functionName)}({QuoteIdentifier(propertyName)}) FROM {QuoteIdentifier(tableName)}";
        // With no filter, the aggregate runs over the whole table; otherwise each filter property
        // adds an equality test.
        if (filter != null)
            query += " WHERE " + string.Join(" AND ",
                filter.GetType().GetProperties().Select(p => $"\"{p.Name}\" = @{p.Name}"));

        await using var connection = CreateConnection();
        return await connection.ExecuteScalarAsync<object>(query, filter);
    }

    public async Task<T> AggregateAsync<T>(string functionName, string propertyName, string tableName,
        object filter = null)
    {
        var query = $"SELECT {SafeFunctionName(functionName)}({QuoteIdentifier(propertyName)}) FROM {QuoteIdentifier(tableName)}";
        if (filter != null)
            query += " WHERE " + string.Join(" AND ",
                filter.GetType().GetProperties().Select(p => $"\"{p.Name}\" = @{p.Name}"));

        await using var connection = CreateConnection();
        // Runs the same query as the object overload, with Dapper converting the scalar to T.
        return await connection.ExecuteScalarAsync<T>(query, filter);
    }

    public async Task<TResult> AggregateAsync<TSource, TResult>(string functionName, Expression<Func<TSource, object>> propertySelector,
        string tableName, object filter = null)
    {
        // A value-type member is wrapped in Convert, so the member is read from its operand.
        var body = propertySelector.Body is UnaryExpression unary ? unary.Operand : propertySelector.Body;
        // Only a plain member access such as x => x.Amount works here. Any other body, such as x
        // => x.Amount + 1, throws InvalidCastException on this cast.
        var propertyName = ((MemberExpression)body).Member.Name;
        return await AggregateAsync<TResult>(functionName, propertyName, tableName, filter);
    }

    public async Task<int> ExecuteAsync(string query, object parameters = null)
    {
        await using var connection = CreateConnection();
        return await connection.ExecuteAsync(query, parameters);
    }

    public async Task<T> ExecuteScalarAsync<T>(string query, object parameters = null)
    {
        await using var connection = CreateConnection();
        return await connection.ExecuteScalarAsync<T>(query, parameters);
    }

    private NpgsqlConnection CreateConnection()
    {
        return new NpgsqlConnection(_connectionString);
    }

    private static string QuoteIdentifier(string name)
    {
        // Doubles any embedded double quotes, so my"tbl becomes "my""tbl". A dotted name such as
        // public.orders is quoted as one identifier, not as a schema and a table.
        return "\"" + name?.Replace("\"", "\"\"") + "\"";
    }

    private static string SafeFunctionName(string functionName)
    {
        // \w accepts only letters, digits and underscore, so count or max passes, while count(*)
        // or any name with spaces or punctuation throws ArgumentException. A null name is tested
        // as empty and also throws.
        if (!Regex.IsMatch(functionName ?? string.Empty, @"^\w+$"))
            throw new ArgumentException("Invalid aggregate function name.", nameof(functionName));
        return functionName;
    }

    #endregion

    #region Transaction Support and Advanced Query Methods

    public async Task<IDbTransaction> BeginTransactionAsync()
    {
        // The connection is opened and kept open for the transaction's lifetime, and it is not
        // disposed here. It stays reachable through the transaction's Connection property, which
        // the transaction-aware methods below reuse.
        var connection = CreateConnection();
        connection.Open(); // Open the connection before starting the transaction
        return await connection.BeginTransactionAsync();
    }

    public async Task<int> ExecuteRawAsync(string query, object parameters = null, IDbTransaction transaction = null)
    {
        // A passed transaction supplies its own open connection, which is left open so later calls
        // can join the same transaction. Without a transaction, a new connection is opened for
        // this call only.
        var connection = transaction?.Connection ?? CreateConnection();
        if (transaction == null) connection.Open();
        try
        {
            return await connection.ExecuteAsync(query, parameters, transaction);
        }
        finally
        {
            // Only a connection this method opened is closed, which returns it to Npgsql's pool;
            // the transaction's connection is left to its owner.
            if (transaction == null) connection.Close();
        }
    }

    public async Task<List<T>> QueryAsync<T>(string query, object parameters = null, IDbTransaction transaction = null)
    {
        var connection = transaction?.Connection ?? CreateConnection();
        if (transaction == null) connection.Open();
        try
        {
            // AsList hands back Dapper's buffered list without copying when it is already a List.
            return (await connection.QueryAsync<T>(query, parameters, transaction)).AsList();
        }
        finally
        {
            if (transaction == null) connection.Close();
        }
    }

    public async Task<dynamic> QuerySingleAsync(string query, object parameters = null,
        IDbTransaction transaction = null)
    {
        var connection = transaction?.Connection ?? CreateConnection();
        if (transaction == null) connection.Open();
        try
        {
            // Throws unless the query returns exactly one row.
            return await connection.QuerySingleAsync(query, parameters, transaction);
        }
        finally
        {
            if (transaction == null) connection.Close();
        }
    }

    public async Task<T> QuerySingleAsync<T>(string query, object parameters = null, IDbTransaction transaction = null)
    {
        var connection = transaction?.Connection ?? CreateConnection();
        if (transaction == null) connection.Open();
        try
        {
            return await connection.QuerySingleAsync<T>(query, parameters, transaction);
        }
        finally
        {
            if (transaction == null) connection.Close();
        }
    }

    public async Task<dynamic> QueryFirstOrDefaultAsync(string query, object parameters = null,
        IDbTransaction transaction = null)
    {
        var connection = transaction?.Connection ?? CreateConnection();
        if (transaction == null) connection.Open();
        try
        {
            // Returns null when no row comes back, and ignores any rows after the first.
            return await connection.QueryFirstOrDefaultAsync(query, parameters, transaction);
        }
        finally
        {
            if (transaction == null) connection.Close();
        }
    }

    public async Task<T> QueryFirstOrDefaultAsync<T>(string query, object parameters = null,
        IDbTransaction transaction = null)
    {
        var connection = transaction?.Connection ?? CreateConnection();
        if (transaction == null) connection.Open();
        try
        {
            return await connection.QueryFirstOrDefaultAsync<T>(query, parameters, transaction);
        }
        finally
        {
            if (transaction == null) connection.Close();
        }
    }

    public async Task<int> InsertTypedAsync<T>(string tableName, T entity, IDbTransaction transaction = null)
    {
        // Builds the same statement text as InsertAsync<T>, with the entity itself as the
        // parameter object.
        var query = BuildInsertQuery(tableName, entity);
        var connection = transaction?.Connection ?? CreateConnection();
        if (transaction == null) connection.Open();
        try
        {
            return await connection.ExecuteAsync(query, entity, transaction);
        }
        finally
        {
            if (transaction == null) connection.Close();
        }
    }

    public async Task<int> UpdateTypedAsync<T>(string tableName, T entity, object filter,
        IDbTransaction transaction = null)
    {
        var query = BuildUpdateQuery(tableName, entity, filter);
        var connection = transaction?.Connection ?? CreateConnection();
        if (transaction == null) connection.Open();
        try
        {
            // Filter values override entity values of the same name, as in UpdateAsync<T>.
            var parameters = MergeObjects(entity, filter);
            return await connection.ExecuteAsync(query, parameters, transaction);
        }
        finally
        {
            if (transaction == null) connection.Close();
        }
    }

    public async Task<bool> DatabaseExistsAsync(string databaseName)
    {
        // pg_database lists every database in the server's cluster, and the name is bound as a
        // parameter.
        var query = @"SELECT 1
                        FROM pg_database
                        WHERE datname = @databaseName";

        var result = await QueryFirstOrDefaultAsync(query, new { databaseName });
        // Any returned row means the name exists; no row gives null.
        return result != null;
    }

    private static string BuildInsertQuery<T>(string tableName, T entity)
    {
        var properties = typeof(T).GetProperties();
        var columns = string.Join(", ", properties.Select(p => $"\"{p.Name}\""));
        var values = string.Join(", ", properties.Select(p => $"@{p.Name}"));
        return $"INSERT INTO {QuoteIdentifier(tableName)} ({columns}) VALUES ({values})";
    }

    private static string BuildUpdateQuery<T>(string tableName, T entity, object filter)
    {
        var properties = typeof(T).GetProperties();
        var columns = string.Join(", ", properties.Select(p => $"\"{p.Name}\" = @{p.Name}"));
        var conditions = string.Join(" AND ",
            filter.GetType().GetProperties().Select(p => $"\"{p.Name}\" = @{p.Name}"));
        return $"UPDATE {QuoteIdentifier(tableName)} SET {columns} WHERE {conditions}";
    }

    /// <summary>
    /// A name present in both objects takes obj2's value.
    /// </summary>
    private static object MergeObjects(object obj1, object obj2)
    {
        var result = new Dictionary<string, object>();
        // The dictionary serves as Dapper's parameter bag. obj2 is read second so that its values
        // replace obj1's, and both objects must be non-null.
        foreach (var prop in obj1.GetType().GetProperties()) result[prop.Name] = prop.GetValue(obj1);
        foreach (var prop in obj2.GetType().GetProperties()) result[prop.Name] = prop.GetValue(obj2);
        return result;
    }

    #endregion
}

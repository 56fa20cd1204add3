/*
 * Runs SQL straight against the database, beside EF Core. Methods that take query text bind the
 * properties of the parameters object to @-named placeholders. The tests show that the table-name
 * overloads take their columns from the entity's properties and their WHERE conditions from the
 * filter object's properties. The transaction overloads run on the connection of a transaction
 * from BeginTransactionAsync.
 */
using System.Data;
using System.Linq.Expressions;

namespace Zennovik.Core.Business.Services.Interfaces;

public interface IRawSqlService
{
    Task<IEnumerable<T>> SelectAsync<T>(string query, object parameters = null);
    Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(string tableName, Func<TSource, TResult> selector, object parameters = null);
    Task<int> InsertAsync(string query, object parameters = null);
    Task<int> InsertAsync<T>(string tableName, T entity);
    Task<int> UpdateAsync(string query, object parameters = null);
    Task<int> UpdateAsync<T>(string tableName, T entity, object filter);
    /// <summary>
    /// functionName is a SQL aggregate such as SUM or COUNT, applied to the propertyName column;
    /// the tests show that an empty name throws ArgumentException.
    /// </summary>
    Task<object> AggregateAsync(string functionName, string propertyName, string tableName, object filter = null);
    Task<T> AggregateAsync<T>(string functionName, string propertyName, string tableName, object filter = null);
    Task<TResult> AggregateAsync<TSource, TResult>(string functionName, Expression<Func<TSource, object>> propertySelector, string tableName, object filter = null);
    Task<int> ExecuteAsync(string query, object parameters = null);
    Task<T> ExecuteScalarAsync<T>(string query, object parameters = null);
    /// <summary>
    /// The caller commits or rolls back the returned transaction and then disposes its connection.
    /// </summary>
    Task<IDbTransaction> BeginTransactionAsync();
    Task<int> ExecuteRawAsync(string query, object parameters = null, IDbTransaction transaction = null);
    Task<List<T>> QueryAsync<T>(string query, object parameters = null, IDbTransaction transaction = null);
    Task<dynamic> QuerySingleAsync(string query, object parameters = null, IDbTransaction transaction = null);
    Task<T> QuerySingleAsync<T>(string query, object parameters = null, IDbTransaction transaction = null);
    Task<dynamic> QueryFirstOrDefaultAsync(string query, object parameters = null, IDbTransaction transaction = null);
    Task<T> QueryFirstOrDefaultAsync<T>(string query, object parameters = null, IDbTransaction transaction = null);
    Task<int> InsertTypedAsync<T>(string tableName, T entity, IDbTransaction transaction = null);
    Task<int> UpdateTypedAsync<T>(string tableName, T entity, object filter, IDbTransaction transaction = null);
    Task<bool> DatabaseExistsAsync(string databaseName);
}

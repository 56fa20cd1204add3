/*
 * The database name and connection string for a MongoDB client.
 */
namespace Zennovik.Core.Business.Common.Interfaces.Mongo;

public interface IMongoDbSettings
{
    string DatabaseName { get; set; }
    string ConnectionString { get; set; }
}

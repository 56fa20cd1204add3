/*
 * Holds the database name and connection string exposed through IMongoDbSettings.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Zennovik.Core.Business.Common.Interfaces.Mongo;

namespace Zennovik.Core.Business.MongoDb.Settings;

public class MongoDbSettings : IMongoDbSettings
{
    public string DatabaseName { get; set; }
    public string ConnectionString { get; set; }
}

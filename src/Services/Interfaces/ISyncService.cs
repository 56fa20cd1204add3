/*
 * Takes one DatabaseSync message, as sent to the services that keep a copy.
 */
using Zennovik.Core.Domain.Contracts;

namespace Zennovik.Core.Business.Services.Interfaces;

public interface ISyncService
{
    Task SyncDataAsync(DatabaseSync data);
}

/*
 * Tracks a set of connection ids for each key, and one key can hold many ids. Add, Remove and
 * GetConnections each take the lock on the outer dictionary first, so they run one at a time
 * against one another.
 */
namespace Zennovik.Core.Business.Mapping;

public class ConnectionMapping<T>
{
    /// <summary>
    /// A key stays here only while its set is non-empty, because Remove drops the key along with
    /// its last id. Count is therefore the number of keys that have at least one connection.
    /// </summary>
    readonly Dictionary<T, HashSet<string>> _connections = [];

    public int Count => _connections.Count;

    public void Add(T key, string connectionId)
    {
        lock (_connections)
        {
            if (!_connections.TryGetValue(key, out var connections))
            {
                connections = [];
                _connections.Add(key, connections);
            }

            lock (connections)
            {
                // Adding the same id twice under one key leaves a single entry, since the set
                // ignores duplicates.
                connections.Add(connectionId);
            }
        }
    }

    /// <summary>
    /// Returns a copy taken under the lock, so it can be iterated while Add or Remove run.
    /// </summary>
    public IEnumerable<string> GetConnections(T key)
    {
        lock (_connections)
        {
            return _connections.TryGetValue(key, out var connections)
                ? connections.ToList()
                : Enumerable.Empty<string>();
        }
    }

    public void Remove(T key, string connectionId)
    {
        lock (_connections)
        {
            if (!_connections.TryGetValue(key, out var connections))
            {
                return;
            }

            lock (connections)
            {
                _ = connections.Remove(connectionId);

                if (connections.Count == 0)
                {
                    _ = _connections.Remove(key);
                }
            }
        }
    }
}

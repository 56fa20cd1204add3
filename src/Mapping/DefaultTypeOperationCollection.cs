/*
 * Keeps type operations keyed by type name.
 */
using Zennovik.Core.Domain.Interfaces.Mapper;

namespace Zennovik.Core.Business.Mapping;

public class DefaultTypeOperationCollection : ITypeOperationCollection
{
    readonly IDictionary<string, ITypeOperation> _typeOperations = new Dictionary<string, ITypeOperation>();

    public void Add(string typeName, ITypeOperation operation)
    {
        _typeOperations.Add(typeName, operation);
    }

    public ITypeOperation this[string key]
    {
        // A missing key reads as null instead of throwing. Add throws on a duplicate name, while
        // the setter overwrites the existing entry.
        get => _typeOperations.TryGetValue(key, out var value) ? value : default;
        set => _typeOperations[key] = value;
    }

    public int Count => _typeOperations.Count;
}

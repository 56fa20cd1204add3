namespace Zennovik.Core.Domain.Interfaces.Mapper;

/// <summary>
/// The entity mapping of one type's operation.
/// </summary>
public interface IEntityMapping
{
}

public interface ITypeOperation
{
    IEntityMapping EntityMapping { get; set; }
}

/// <summary>
/// Operations registered per type name.
/// </summary>
public interface ITypeOperationCollection
{
    void Add(string typeName, ITypeOperation operation);
    ITypeOperation this[string key] { get; set; }
    int Count { get; }
}

using Zennovik.Core.Domain.Enums;

namespace Zennovik.Core.Domain.Contracts;

/// <summary>
/// An object stored as JSON, either as entity data or as model data with the model's type.
/// </summary>
public interface IJsonStore
{
    string EntityType { get; set; }
    string EntityData { get; set; }
    string ModelType { get; set; }
    string ModelData { get; set; }
    DBOperationType OperationType { get; set; }
    bool UseModelData { get; set; }
    MappingType MappingType { get; set; }
    bool UseJsonStoreConverter { get; set; }
}

public class JsonStore : IJsonStore
{
    public string EntityType { get; set; }
    public string EntityData { get; set; }
    public string ModelType { get; set; }
    public string ModelData { get; set; }
    public DBOperationType OperationType { get; set; }
    public bool UseModelData { get; set; }
    public MappingType MappingType { get; set; }
    public bool UseJsonStoreConverter { get; set; }
}

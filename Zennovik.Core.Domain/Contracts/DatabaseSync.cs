using Zennovik.Core.Domain.Enums;

namespace Zennovik.Core.Domain.Contracts;

/// <summary>
/// Message that carries a changed entity, or a list of them, as JSON to the services that keep a copy.
/// </summary>
public class DatabaseSync
{
    public DBOperationType OperationType { get; set; }
    public string DbEntityType { get; set; }
    public bool IsEntityList { get; set; }
    public string ObjectType { get; set; }
    public string Entity { get; set; }
}

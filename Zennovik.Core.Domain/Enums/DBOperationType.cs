/*
 * Operation kinds that DatabaseSync and JsonStore carry; Sync is the default value.
 */
namespace Zennovik.Core.Domain.Enums;

public enum DBOperationType
{
    Sync,
    Update
}

/*
 * The mapping kind a JsonStore carries; List is the only value, so it is also the default.
 */
namespace Zennovik.Core.Domain.Enums;

public enum MappingType
{
    List
}

/*
 * Supplies a type operation whose EntityMapping starts as a new EntityMapping instance and can be
 * replaced.
 */
using Zennovik.Core.Domain.Interfaces.Mapper;

namespace Zennovik.Core.Business.Mapping;

public class DefaultTypeOperation : ITypeOperation
{
    public IEntityMapping EntityMapping { get; set; } = new EntityMapping();
}

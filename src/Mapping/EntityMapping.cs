/*
 * An empty class that implements the IEntityMapping interface.
 */
using Zennovik.Core.Domain.Interfaces.Mapper;

namespace Zennovik.Core.Business.Mapping;

public class EntityMapping : IEntityMapping
{
}

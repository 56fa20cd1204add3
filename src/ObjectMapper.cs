/*
 * Wraps any object in a JsonStore that records the target entity type without version details and
 * carries the object serialized with reference loops ignored. The JSON goes to EntityData, or,
 * when the object is not treated as the entity, to ModelData with ModelType set, and UseModelData
 * records which. The generic overload only supplies typeof(TEntity) and always leaves the
 * converter flag false.
 */
using Zennovik.Core.Common;
using Zennovik.Core.Domain.Contracts;
using Zennovik.Core.Domain.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Zennovik.Core.Business
{
    public static class ObjectMapper
    {
        public static IJsonStore ToJsonStoreObject(this object obj, Type entityType, bool treatAsEntity = true, bool useIJsonStoreConverter = false)
        {
            JsonStore jsonStore = new()
            {
                EntityType = entityType.AssemblyQualifiedNameWithNoVersion()
            };

            if (treatAsEntity)
            {
                jsonStore.EntityData = obj.Serialize(ReferenceLoopHandling.Ignore, true);
            }
            else
            {
                jsonStore.ModelType = obj.GetType().AssemblyQualifiedNameWithNoVersion();
                jsonStore.ModelData = obj.Serialize(ReferenceLoopHandling.Ignore, true);
            }

            // Every store built here is marked as a Sync operation with List mapping, whatever the
            // object's shape.
            jsonStore.OperationType = DBOperationType.Sync;
            jsonStore.UseModelData = !treatAsEntity;
            jsonStore.MappingType = MappingType.List;
            jsonStore.UseJsonStoreConverter = useIJsonStoreConverter;

            return jsonStore;
        }

        public static IJsonStore ToJsonStoreObject<TEntity>(this object obj, bool treatAsEntity = true)
        {
            Type entityType = typeof(TEntity);

            return ToJsonStoreObject(obj, entityType, treatAsEntity);
        }
    }
}

using Zennovik.Core.Common;
using Zennovik.Core.Domain.Contracts;
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;
using Zennovik.Core.Domain.Enums;
using System.Linq;
using System.Threading.Tasks;

namespace Zennovik.Core.Business
{
    public static class Extensions
    {
        public static string GetControllerName(this string controller)
        {
            // A null controller gives -1 here, so null comes back unchanged. The name is cut at
            // the first "Controller", ignoring case: "HomeController" gives "Home", and
            // "ControllerBase" gives an empty string.
            int index = controller?.IndexOf("Controller", StringComparison.OrdinalIgnoreCase) ?? -1;
            return index < 0 ? controller : controller.Substring(0, index);
        }

        /// <summary>
        /// Convert an object to a database sync object
        /// </summary>
        /// <param name="entity">Entity to sync</param>
        /// <param name="operationType">Database operation type</param>
        public static async Task<DatabaseSync> ToDatabaseSyncObject(this object entity, DBOperationType operationType)
        {
            Type entityType = default;

            // For collections, DbEntityType records the element type while ObjectType keeps the
            // collection's own type, so the receiver can read both.
            bool isEntityList = entity.IsList() || entity.IsGenericIEnumerableType();
            if (isEntityList)
            {
                entityType = entity.GetType().GetGenericElementType();
            }
            else
            {
                entityType = entity.GetType();
            }

            DatabaseSync dbSync = new()
            {
                OperationType = operationType,
                DbEntityType = entityType.AssemblyQualifiedNameWithNoVersion(),
                IsEntityList = isEntityList,
                ObjectType = entity.GetType().AssemblyQualifiedNameWithNoVersion(),
                Entity = await entity.SerializeAsync(ReferenceLoopHandling.Ignore, true)
            };

            return dbSync;
        }

        public static string ConvertNameToWords(this string name)
        {
            // Splits before a capital that follows a lower-case letter, and before the last capital
            // of a run that a lower-case letter follows: "ControllerName" gives "Controller Name",
            // and "HTTPMethod" gives "HTTP Method". Regex.Split throws on a null name.
            string[] parts = Regex.Split(name, "(?<=[A-Z])(?=[A-Z][a-z])|(?<=[a-z])(?=[A-Z])");

            return string.Join(" ", parts);
        }
    }
}

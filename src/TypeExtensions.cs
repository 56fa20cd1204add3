/*
 * Builds lower-case, dash-joined names for queues, exchanges and routing keys from type full names
 * and optional application or project prefixes. Each builder ends in the single-string
 * ToKebabFormat, so "My.App.Order" gives "my-app-order".
 */
using System;
using System.Linq;

namespace Zennovik.Core.Business
{
    public static class TypeExtensions
    {
        public static string ToKebabFormat(this string str)
        {
            // Empty pieces stay: "List`1[[X]]" gives "list`1--x--". A null string throws.
            return string.Join("-", str.Split('.', '[', ']').Select(x => x.ToLower()));
        }

        public static string ToKebabFormat(this string value, string prefix = "", params string[] values)
        {
            prefix = string.IsNullOrEmpty(prefix) ? "" : prefix.ToKebabFormat() + "-";
            // "Order" with prefix "app" and value "v1" gives "app-order-v1".
            return prefix + string.Join("-", values.Prepend(value).Select(s => s.ToKebabFormat()));
        }

        public static string ToKebabFormat(this Type type, bool addNamespace = true)
        {
            if (!addNamespace)
            {
                return type?.Name?.ToKebabFormat() ?? string.Empty;
            }

            return type?.FullName?.ToKebabFormat() ?? string.Empty;
        }

        public static string GetQueueName(this Type type)
        {
            return type.FullName?.ToKebabFormat() ?? string.Empty;
        }

        public static string GetQueueName(this Type type, string appName)
        {
            return type.FullName?.ToKebabFormat(appName) ?? string.Empty;
        }

        public static string GetExchangeName(this Type type)
        {
            // A null FullName, as for a generic parameter, leaves just "ex-".
            return $"ex-{type.FullName?.ToKebabFormat()}";
        }

        public static string GetDefaultExchangeFormat(this Type type)
        {
            return $"{type.Namespace}:{type.Name}";
        }

        public static string GetExchangeName(this Type type, string appName)
        {
            return $"ex-{type.FullName?.ToKebabFormat(appName ?? string.Empty)}";
        }

        public static string GetRoutingKey(this Type type, string projectName)
        {
            return type.GetRoutingKey(projectName ?? "", null);
        }

        public static string GetRoutingKey(this Type type, string preFix = null, string postFix = null)
        {
            preFix = string.IsNullOrEmpty(preFix) ? string.Empty : $"{preFix.ToKebabFormat()}-";
            postFix = string.IsNullOrEmpty(postFix) ? string.Empty : $"-{postFix.ToKebabFormat()}";
            // Prefix "Proj" and postfix "Retry" on type "A.B" give "proj-a-b-retry".
            return preFix + type.FullName.ToKebabFormat() + postFix;
        }

        public static string GetAlternateExchangeName(this Type type, string appName = null)
        {
            // Only a non-null appName adds a prefix; an empty one becomes "-" and so adds a
            // leading dash.
            appName = appName != null ? $"{appName}-" : null;
            return appName?.ToKebabFormat() + type.FullName.ToKebabFormat();
        }

        public static string GetDefaultAlternateExchangeName(this Type type)
        {
            return type.FullName.ToKebabFormat() ?? "";
        }
    }
}

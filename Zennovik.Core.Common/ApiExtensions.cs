using System.Collections;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Zennovik.Core.Common;

/// <summary>
/// JSON helpers on Newtonsoft.Json and type helpers shared by the services. In every JSON helper,
/// ignoreNulls leaves out (or skips) null values; property names are kept as they are.
/// </summary>
public static class ApiExtensions
{
    private static JsonSerializerSettings Settings(ReferenceLoopHandling loopHandling, bool ignoreNulls) => new()
    {
        ReferenceLoopHandling = loopHandling,
        NullValueHandling = ignoreNulls ? NullValueHandling.Ignore : NullValueHandling.Include
    };

    public static string Serialize(this object obj, ReferenceLoopHandling loopHandling, bool ignoreNulls)
    {
        return JsonConvert.SerializeObject(obj, Settings(loopHandling, ignoreNulls));
    }

    public static Task<string> SerializeAsync(this object obj, ReferenceLoopHandling loopHandling, bool ignoreNulls)
    {
        return Task.Run(() => obj.Serialize(loopHandling, ignoreNulls));
    }

    public static T Deserialize<T>(this string json, bool ignoreNulls)
    {
        return JsonConvert.DeserializeObject<T>(json, Settings(ReferenceLoopHandling.Error, ignoreNulls));
    }

    public static ValueTask<T> DeserializeAsync<T>(this string json, bool ignoreNulls)
    {
        return new ValueTask<T>(Task.Run(() => json.Deserialize<T>(ignoreNulls)));
    }

    public static bool IsList(this object obj) => obj is IList;

    public static bool IsGenericIEnumerableType(this object obj)
    {
        return obj is not string && obj?.GetType().GetGenericElementType() != null;
    }

    /// <summary>
    /// The element type of an array or of the first IEnumerable&lt;T&gt; the type implements; null when there is none.
    /// </summary>
    public static Type GetGenericElementType(this Type type)
    {
        return type.IsArray
            ? type.GetElementType()
            : type.GetInterfaces().Prepend(type)
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                ?.GetGenericArguments()[0];
    }

    /// <summary>
    /// The assembly-qualified name without Version, Culture and PublicKeyToken, type arguments' included.
    /// </summary>
    public static string AssemblyQualifiedNameWithNoVersion(this Type type)
    {
        return Regex.Replace(type.AssemblyQualifiedName ?? type.FullName ?? type.Name,
            @", (Version|Culture|PublicKeyToken)=[^,\]]*", string.Empty);
    }
}

using System.Dynamic;

namespace Zennovik.Core.Domain.Interfaces.Serialization;

/// <summary>
/// Reads stored JSON back to an ExpandoObject or to a typed object.
/// </summary>
public interface IJsonStoreConverter
{
    ExpandoObject Deserialize(string jsonString);
    T Deserialize<T>(string jsonString);
    Task<ExpandoObject> DeserializeAsync(string jsonString);
    Task<T> DeserializeAsync<T>(string jsonString);
}

/*
 * Turns JSON text into an ExpandoObject or into an instance of T, in sync and async forms. The
 * typed methods first deserialize to an ExpandoObject, then create a new T and copy each entry
 * whose key equals one of T's public property names, converting it with Convert.ChangeType.
 * Entries with no matching property are dropped. Failures are rethrown as
 * InvalidOperationException, with the cause kept as the inner exception.
 */
using System.Dynamic;
using Zennovik.Core.Common;
using Zennovik.Core.Domain.Interfaces.Serialization;

namespace Zennovik.Core.Business.Mapping;

public class DefaultJsonStoreConverter : IJsonStoreConverter
{
    public ExpandoObject Deserialize(string jsonString)
    {
        // Null or empty input returns null without any parsing.
        if (string.IsNullOrEmpty(jsonString))
        {
            return default;
        }

        try
        {
            return ApiExtensions.Deserialize<ExpandoObject>(jsonString, true);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Error deserializing JSON", ex);
        }
    }

    public T Deserialize<T>(string jsonString)
    {
        if (string.IsNullOrEmpty(jsonString))
        {
            return default;
        }

        try
        {
            // Step 1: Deserialize the JSON string into a dictionary
            var dynamicObject = this.Deserialize(jsonString);

            // Step 2: Create an instance of the target type T
            var result = Activator.CreateInstance<T>();

            // Step 3: Map dictionary values to the target object
            var dictionary = dynamicObject as IDictionary<string, object>;
            foreach (var property in typeof(T).GetProperties())
            {
                if (dictionary.TryGetValue(property.Name, out var value))
                {
                    // Convert.ChangeType converts between IConvertible types, so a string such as
                    // "42" becomes 42 for an int property. A null value for a value-type property,
                    // or any value it cannot convert, throws and is wrapped below.
                    property.SetValue(result, Convert.ChangeType(value, property.PropertyType));
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Error deserializing or mapping JSON", ex);
        }
    }

    public Task<ExpandoObject> DeserializeAsync(string jsonString)
    {
        if (string.IsNullOrEmpty(jsonString))
        {
            // Unlike the other three methods, empty input here throws ArgumentNullException
            // instead of returning default.
            throw new ArgumentNullException(nameof(jsonString));
        }

        try
        {
            // The task is returned without being awaited. Only exceptions raised before it is
            // handed back are wrapped here; exceptions raised later come out unwrapped when the
            // caller awaits the task.
            return ApiExtensions
                .DeserializeAsync<ExpandoObject>(jsonString, true)
                .AsTask();
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Error deserializing JSON", ex);
        }
    }

    public async Task<T> DeserializeAsync<T>(string jsonString)
    {
        if (string.IsNullOrEmpty(jsonString))
        {
            return default;
        }

        try
        {
            // Step 1: Deserialize the JSON string asynchronously into an ExpandoObject
            dynamic result = await this.DeserializeAsync(jsonString);

            // Step 2: Create an instance of the target type T
            var targetObject = Activator.CreateInstance<T>();

            // Step 3: Map dictionary values to the target object
            var dictionary = result as IDictionary<string, object>;
            foreach (var property in typeof(T).GetProperties())
            {
                if (dictionary.TryGetValue(property.Name, out var value))
                {
                    // Uses the same mapping as the sync version. An InvalidOperationException
                    // thrown by the awaited call is wrapped a second time by the catch below.
                    property.SetValue(targetObject, Convert.ChangeType(value, property.PropertyType));
                }
            }

            return targetObject;
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Error deserializing or mapping JSON", ex);
        }
    }
}

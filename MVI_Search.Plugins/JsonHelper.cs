using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace MVI_Search.Plugins
{
    /// <summary>
    /// Provides a static methods to serialize and deserialize JSON string or stream 
    /// into specified type using DataContractJsonSerializer.
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Deserializes JSON string into a specific type.
        /// </summary>
        /// <typeparam name="T">The type to deserialize JSON into.</typeparam>
        /// <param name="json">JSON string that contains the object data that need to be deserialized into T type object.</param>
        /// <returns>An instance of type T deserialized from JSON string.</returns>
        public static T Deserialize<T>(string json)
        {
            // Input is read as UTF-8, so the same encoding must be used by whoever writes the
            // request.
            using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                return (T)serializer.ReadObject(memoryStream);
            }
        }

        /// <summary>
        /// Deserializes JSON string into a specific type.
        /// </summary>
        /// <param name="json">JSON string that contains the object data that need to be deserialized into T type object.</param>
        /// <param name="type">The type to deserialize JSON into.</param>
        /// <returns>An instance of type T deserialized from JSON string.</returns>
        public static object Deserialize(string json, Type type)
        {
            using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                var serializer = new DataContractJsonSerializer(type);
                return serializer.ReadObject(memoryStream);
            }
        }

        /// <summary>
        /// Serializes a specific type into JSON string.
        /// </summary>
        /// <typeparam name="T">The type to serialize into JSON.</typeparam>
        /// <param name="obj">The object serializes into JSON.</param>
        /// <returns>JSON string that represent for an object of type T.</returns>
        public static string Serialize<T>(T obj)
        {
            using (var memoryStream = new MemoryStream())
            {
                // Using obj.GetType() means a subclass passed as T is written with its own
                // members, and a null obj throws here.
                var serializer = new DataContractJsonSerializer(obj.GetType());
                serializer.WriteObject(memoryStream, obj);
                // The output is UTF-8, matching what Deserialize expects, so a serialized object
                // can be read back with the same helper.
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Serializes a specific type into JSON string.
        /// </summary>
        /// <param name="obj">The object serializes into JSON.</param>
        /// <param name="type">The type to serialize into JSON.</param>
        /// <returns>JSON string that represent for an object of type T.</returns>
        public static string Serialize(object obj, Type type)
        {
            using (var memoryStream = new MemoryStream())
            {
                // Here the contract is the given type rather than the runtime type of obj, so type
                // must be obj's type or a type the serializer accepts for it.
                var serializer = new DataContractJsonSerializer(type);
                serializer.WriteObject(memoryStream, obj);
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }
    }
}

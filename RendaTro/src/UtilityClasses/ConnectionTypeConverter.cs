using System;
using Newtonsoft.Json;

namespace RendaTro.UtilityClasses
{
    /// <summary>
    /// Reads a property declared as the abstract Connection as the connection type T; writing is
    /// left to the serializer.
    /// </summary>
    public class ConnectionTypeConverter<T> : JsonConverter where T : Connection
    {
        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Connection).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<T>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}

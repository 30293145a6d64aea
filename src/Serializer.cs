using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

/// <summary>
/// Writes and reads objects as indented JSON text, or as BSON when binary. Null settings mean the
/// defaults: references kept, so a level's Container loop and shared objects come back whole.
/// </summary>
public static class Serializer
{
    private static JsonSerializerSettings Defaults(bool binary)
    {
        var settings = new JsonSerializerSettings { PreserveReferencesHandling = PreserveReferencesHandling.Objects };
        if (binary)
            settings.Converters.Add(new UInt64Converter());
        return settings;
    }

    public static void SerializeObjectToFile(string path, object value, JsonSerializerSettings settings, bool binary, bool indented)
    {
        var serializer = JsonSerializer.Create(settings ?? Defaults(binary));
        serializer.Formatting = indented && !binary ? Formatting.Indented : Formatting.None;
        using (var stream = File.Create(path))
        using (JsonWriter writer = binary ? (JsonWriter)new BsonDataWriter(stream) : new JsonTextWriter(new StreamWriter(stream)))
            serializer.Serialize(writer, value);
    }

    public static T DeserializeObjectFromFile<T>(string path, JsonSerializerSettings settings, bool binary)
    {
        var serializer = JsonSerializer.Create(settings ?? Defaults(binary));
        using (var stream = File.OpenRead(path))
        using (JsonReader reader = binary ? (JsonReader)new BsonDataReader(stream) : new JsonTextReader(new StreamReader(stream)))
            return serializer.Deserialize<T>(reader);
    }

    /// <summary>BSON has no unsigned 64-bit integer: ids are kept in a signed one, bit for bit.</summary>
    private class UInt64Converter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ulong);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(unchecked((long)(ulong)value));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return unchecked((ulong)Convert.ToInt64(reader.Value));
        }
    }
}

// Stand-in machinery (no game type): reads the untyped slots of the saved server state (settings values, stored reply entries) back as plain JSON types.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public sealed class PlainObjectConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(object);
	}

	public override bool CanWrite
	{
		get { return false; }
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		return ServerJson.plain(JToken.Load(reader));
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		throw new NotSupportedException("PlainObjectConverter only reads.");
	}
}

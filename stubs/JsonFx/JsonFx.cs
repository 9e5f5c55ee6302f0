// Stand-in for JsonFx.Json (JsonReader, JsonWriter), handed on to Newtonsoft.Json. As JsonFx does, public fields
// and properties are written, and values of type object come back as Dictionary<string, object>, arrays (typed
// when all items share a type, else object[]) and plain numbers, strings and booleans.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
	public static class JsonReader
	{
		static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
		{
			Converters = { new PlainObjectConverter() },
		};

		public static T Deserialize<T>(string value)
		{
			return JsonConvert.DeserializeObject<T>(value, s_Settings);
		}

		class PlainObjectConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(object);
			}

			public override bool CanWrite { get { return false; } }

			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return Plain(JToken.Load(reader));
			}

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}

			static object Plain(JToken token)
			{
				switch (token.Type)
				{
					case JTokenType.Object:
						return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
					case JTokenType.Array:
						object[] items = token.Select(Plain).ToArray();
						Type[] types = items.Select(item => item == null ? null : item.GetType()).Distinct().ToArray();
						if (types.Length != 1 || types[0] == null || types[0] == typeof(object))
							return items;
						Array typed = Array.CreateInstance(types[0], items.Length);
						Array.Copy(items, typed, items.Length);
						return typed;
					case JTokenType.Integer:
						long number = token.Value<long>();
						return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
					case JTokenType.Null:
					case JTokenType.Undefined:
						return null;
					default:
						return ((JValue)token).Value;
				}
			}
		}
	}

	public static class JsonWriter
	{
		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value);
		}
	}
}

/*
 * Parses JSON text with Newtonsoft into a tree of plain objects by walking the JToken tree
 * recursively, and turns objects back into text with JsonConvert.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lanroro
{
	/// <summary>
	/// JSON text to and from plain objects: Dictionary&lt;string, object&gt;, List&lt;object&gt;, long, double,
	/// bool, string and null.
	/// </summary>
	public class Json
	{
		public static string Serialize(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}

		/// <summary>null when the text isn't JSON.</summary>
		public static object Deserialize(string json)
		{
			try
			{
				// DateParseHandling.None keeps a date-like string as a string token, so it comes
				// back exactly as written. JsonTextReader also accepts single-quoted strings, as
				// the tests' config texts use.
				JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
				return ToObject(JToken.ReadFrom(reader));
			}
			catch(JsonException)
			{
				// Only JsonException is caught. A null text throws from the StringReader
				// constructor instead.
				return null;
			}
		}

		static object ToObject(JToken token)
		{
			switch(token.Type)
			{
			case JTokenType.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach(KeyValuePair<string, JToken> pair in (JObject)token)
				{
					dict[pair.Key] = ToObject(pair.Value);
				}
				return dict;
			case JTokenType.Array:
				List<object> list = new List<object>();
				foreach(JToken item in token)
				{
					list.Add(ToObject(item));
				}
				return list;
			case JTokenType.Integer:
				// Every integer becomes long and every other number becomes double, so callers
				// must convert, as SerializeUtils.JsonToInt does.
				return token.Value<long>();
			case JTokenType.Float:
				return token.Value<double>();
			case JTokenType.Boolean:
				return token.Value<bool>();
			case JTokenType.Null:
				return null;
			default:
				// String tokens land here, and any other token kind is turned into its string
				// value.
				return token.Value<string>();
			}
		}
	}
}

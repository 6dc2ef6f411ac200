/*
 * Converts between the plain object trees that Json produces and typed objects. Each element type
 * supplies a converter delegate, such as ShareConfig.FromDict, and the dictionary, list and
 * single-value helpers apply it to each item. The FromJson helpers chain Json.Deserialize with
 * these converters. For the dictionary helper, text that fails to parse gives null; for the object
 * helper, the converter is handed null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lanroro
{
	/// <summary>
	/// Plain JSON objects (see Json) to typed ones and back; fromDict and toDict convert one value. A null
	/// dictionary or list gives null back.
	/// </summary>
	public static class SerializeUtils
	{
		public static object JsonToObject<T>(object obj)
		{
			// This is a direct cast. A number parsed by Json is a boxed long or double, so asking
			// for T = int throws InvalidCastException; use JsonToInt for that case.
			return (T)obj;
		}

		public static object JsonToInt(object obj)
		{
			// Convert.ToInt32 rounds a double to the nearest even number on ties (2.5 gives 2),
			// and it throws OverflowException outside int range.
			return Convert.ToInt32(obj);
		}

		public static Dictionary<string, T> DeserializeDictionary<T>(this IDictionary dict, Func<object, object> fromDict)
		{
			if(dict == null) return null;
			Dictionary<string, T> result = new Dictionary<string, T>();
			foreach(DictionaryEntry entry in dict)
			{
				// Keys must be strings. The cast to T throws if the converter returns another
				// type, and a null result works only when T is a reference or nullable type.
				result[(string)entry.Key] = (T)fromDict(entry.Value);
			}
			return result;
		}

		public static Dictionary<string, object> SerializeDictionary<T>(this Dictionary<string, T> dict, Func<object, object> toDict)
		{
			if(dict == null) return null;
			Dictionary<string, object> result = new Dictionary<string, object>();
			foreach(KeyValuePair<string, T> pair in dict)
			{
				result[pair.Key] = toDict(pair.Value);
			}
			return result;
		}

		public static List<T> DeserializeArray<T>(this IList list, Func<object, object> fromDict)
		{
			if(list == null) return null;
			List<T> result = new List<T>();
			foreach(object item in list)
			{
				result.Add((T)fromDict(item));
			}
			return result;
		}

		public static T DeserializeObject<T>(this object obj, Func<object, object> fromDict)
		{
			return (T)fromDict(obj);
		}

		public static string SerializeObjectToJson(this object obj)
		{
			return Json.Serialize(obj);
		}

		public static Dictionary<string, T> DeserializeDictionaryFromJson<T>(this string json, Func<object, object> fromDict)
		{
			return (Json.Deserialize(json) as IDictionary).DeserializeDictionary<T>(fromDict);
		}

		public static T DeserializeObjectFromJson<T>(this string json, Func<object, object> fromDict)
		{
			return Json.Deserialize(json).DeserializeObject<T>(fromDict);
		}

		public static object ValueOrDefault(this Dictionary<string, object> dict, string key, object defaultValue)
		{
			object value;
			// dict must not be null. A key that is present with a null value returns null, not
			// defaultValue.
			if(dict.TryGetValue(key, out value))
			{
				return value;
			}
			return defaultValue;
		}
	}
}

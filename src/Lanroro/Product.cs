/*
 * Defines a purchasable product record and converts it to and from a string-keyed dictionary.
 * FromDict reverses ToDict using the same keys, so a product written by ToDict reads back with the
 * same field values. The store configuration uses the pair for each entry of its product table.
 */
using System.Collections.Generic;

namespace Lanroro
{
	[System.Serializable]
	public class Product
	{
		public static class Type
		{
			/// <summary>
			/// Store code compares type only with Consumable, so every other value, NonConsumable
			/// included, takes the non-consumable path.
			/// </summary>
			public const int Consumable = 0;
			public const int NonConsumable = 1;
		}

		public string id;
		public string price;
		public string title;
		public string desc;
		public int type;
		public string name;
		public int count;
		public int days;
		public bool free;
		public string priceNumber;

		/// <summary>
		/// Returns null for anything that is not a Product, so callers can pass untyped values
		/// through.
		/// </summary>
		public static object ToDict(object obj)
		{
			var product = obj as Product;
			if(product == null) return null;
			
			var dict = new Dictionary<string, object>();
			dict["id"] = product.id;
			dict["price"] = product.price;
			dict["title"] = product.title;
			dict["desc"] = product.desc;
			dict["type"] = product.type;
			dict["name"] = product.name;
			dict["count"] = product.count;
			dict["days"] = product.days;
			dict["free"] = product.free;
			dict["priceNumber"] = product.priceNumber;

			return dict;
		}
		
		public static object FromDict(object obj)
		{
			var dict = obj as Dictionary<string, object>;
			if(dict == null) return null;
			
			var this_ = new Product();
			// Missing keys fall back to defaults. Numeric fields go through Convert.ToInt32, so a
			// JSON number parsed as long or double, such as 5L, still becomes 5. String fields are
			// cast directly and throw InvalidCastException if the stored value is not a string.
			this_.id = (string)dict.ValueOrDefault("id", null);
			this_.price = (string)dict.ValueOrDefault("price", null);
			this_.title = (string)dict.ValueOrDefault("title", null);
			this_.desc = (string)dict.ValueOrDefault("desc", null);
			this_.type = System.Convert.ToInt32(dict.ValueOrDefault("type", 0));
			this_.name = (string)dict.ValueOrDefault("name", null);
			this_.count = System.Convert.ToInt32(dict.ValueOrDefault("count", 0));
			this_.days = System.Convert.ToInt32(dict.ValueOrDefault("days", 0));
			this_.free = (bool)dict.ValueOrDefault("free", false);
			this_.priceNumber = (string)dict.ValueOrDefault("priceNumber", string.Empty);
			
			return this_;
		}
	}
}

/*
 * Holds the store configuration: plugin type name, product table keyed by product key, string
 * options and a disabled flag. It converts to and from a dictionary, mapping each product through
 * Product's ToDict and FromDict.
 */
using System.Collections;
using System.Collections.Generic;

namespace Lanroro
{
	public class StoreConfig
	{
		public string plugin;
		public Dictionary<string, Product> products;
		public Dictionary<string, string> options;
		public bool disabled;

		public static object ToDict(object obj)
		{
			var config = obj as StoreConfig;
			if(config == null) return null;
			
			var dict = new Dictionary<string, object>();
			dict["plugin"] = config.plugin;
			// Products are written one by one through Product.ToDict, while options are stored as
			// they are.
			dict["products"] = config.products.SerializeDictionary(Product.ToDict);
			dict["options"] = config.options;
			dict["disabled"] = config.disabled;
			
			return dict;
		}
		
		public static object FromDict(object obj)
		{
			var dict = obj as Dictionary<string, object>;
			if(dict == null) return null;
			
			var this_ = new StoreConfig();
			// plugin and products use the indexer, so a missing key throws KeyNotFoundException.
			// options and disabled are optional and fall back to null and false.
			this_.plugin = (string)dict["plugin"];
			this_.products = (dict["products"] as IDictionary).DeserializeDictionary<Product>(Product.FromDict);
			this_.options = (dict.ValueOrDefault("options", null) as IDictionary).DeserializeDictionary<string>(SerializeUtils.JsonToObject<string>);
			this_.disabled = (bool)dict.ValueOrDefault("disabled", false);
			
			return this_;
		}
	}
}

/*
 * Holds the share plugin settings. FromDict builds one from a Json dictionary, requires only
 * plugin, and returns null for anything that is not a dictionary.
 */
using System.Collections.Generic;

namespace Lanroro
{
	public class ShareConfig
	{
		public string plugin;
		public string share_link;
		public string developer_link;
		public string review_link;
		public string weixin_id;
		public string app_id;
		public bool amazon;

		public static object FromDict(object obj)
		{
			var dict = obj as Dictionary<string, object>;
			if(dict == null) return null;

			var this_ = new ShareConfig();
			// A missing plugin key throws KeyNotFoundException.
			this_.plugin = (string)dict["plugin"];
			this_.share_link = (string)dict.ValueOrDefault("share_link", null);
			this_.developer_link = (string)dict.ValueOrDefault("developer_link", null);
			this_.review_link = (string)dict.ValueOrDefault("review_link", null);
			this_.weixin_id = (string)dict.ValueOrDefault("weixin_id", null);
			this_.app_id = (string)dict.ValueOrDefault("app_id", null);
			// When present, amazon must be a JSON boolean; the unboxing cast throws otherwise.
			this_.amazon = (bool)dict.ValueOrDefault("amazon", false);

			return this_;
		}
	}
}

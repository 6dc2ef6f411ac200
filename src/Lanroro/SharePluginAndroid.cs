/*
 * Fills ShareManager's static slots with Android implementations that call static Java methods
 * through AndroidHelper. The manager property finds the ShareManager on the same GameObject so
 * that config values such as app_id can be read.
 */
using UnityEngine;

namespace Lanroro
{
	public class SharePluginAndroid : MonoBehaviour 
	{
		private ShareManager _manager;
		public ShareManager manager
		{
			get
			{
				if (_manager == null)
				{
					_manager = GetComponent<ShareManager>();
				}
				return _manager;
			}
		}

		void Awake () 
		{
			ShareManager._Share += Share;
			ShareManager._RateApp += RateApp;
			ShareManager._CanShareWithWeixin += CanShareWithWeixin;
			ShareManager._ShareWebpageWithWeixin += ShareWebPageWithWeixin;
			ShareManager._RegisterWeixin += RegisterWeixin;
			// Image sharing ignores the bytes and shares only the text and url as plain text.
			ShareManager._ShareImage += (bytes, text, url) =>
			{
				Share(text, url);
			};
		}
		public void Share(string text, string url)
		{
			// Text and url are joined with " - ", so "Hi" and "u" are sent as "Hi - u".
			AndroidHelper.utils.CallStatic("Share", AndroidHelper.activity, text + " - " + url);
		}
		public void RateApp()
		{
			// The config's amazon flag chooses which store's rating page opens, using the same
			// app_id either way.
			if(manager.config.amazon)
			{
				AndroidHelper.utils.CallStatic("RateAppInAmazon", AndroidHelper.activity, manager.config.app_id);
			}
			else
			{
				AndroidHelper.utils.CallStatic("RateAppInGooglePlay", AndroidHelper.activity, manager.config.app_id);
			}
		}
		public bool CanShareWithWeixin()
		{
			return AndroidHelper.utils.CallStatic<bool>("CanShareWithWeixin");
		}
		public void ShareWebPageWithWeixin(string url, string title, string desc, int type)
		{
			AndroidHelper.utils.CallStatic("ShareWebPageWithWeixin", url, title, desc, type);
		}
		public void RegisterWeixin(string appId)
		{
			AndroidHelper.utils.CallStatic("RegisterWeixin", appId, AndroidHelper.activity);
		}
	}
}

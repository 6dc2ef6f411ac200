/*
 * A fallback share plugin. Its Share does nothing, and its RateApp opens the manager config's
 * review_link. Only these two slots are filled.
 */
using UnityEngine;

namespace Lanroro
{
	public class SharePluginDefault : MonoBehaviour 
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
		}

		public static void Share(string text, string url)
		{
		}

		public void RateApp()
		{
			Application.OpenURL(manager.config.review_link);
		}
	}
}

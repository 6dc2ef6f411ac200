/*
 * Looks up the Unity player's current Android activity and the game's Java Utils class on first
 * use and caches each for later calls, and posts actions to run on that activity's UI thread.
 */
using UnityEngine;

namespace Lanroro
{
	public class AndroidHelper
	{
		private static AndroidJavaObject _activity;
		public static AndroidJavaObject activity
		{
			get
			{
				if(_activity == null)
				{
					_activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
				}
				return _activity;
			}
		}

		// The game's own Java helper: sharing, rating, Weixin and native dialogs.
		private static AndroidJavaClass _utils;
		public static AndroidJavaClass utils
		{
			get
			{
				if(_utils == null)
				{
					_utils = new AndroidJavaClass("com.lanroro.libs.Utils");
				}
				return _utils;
			}
		}

		public static void RunOnUiThread(System.Action action)
		{
			activity.Call("runOnUiThread", new AndroidJavaRunnable(action));
		}
	}
}

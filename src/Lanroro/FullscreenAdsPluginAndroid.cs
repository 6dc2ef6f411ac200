/*
 * Android ad plugin that the manager attaches: its Awake subscribes its methods to the manager's
 * static delegates, then sets up Chartboost, and also MoPub when the config has a mopub_id.
 * Interstitials prefer Chartboost and fall back to MoPub, and a Chartboost cache failure starts a
 * MoPub cache. Calls that change native state are queued onto the Android UI thread, while the
 * has-cached checks call the Java classes directly and return at once.
 */
using UnityEngine;

namespace Lanroro
{
	public class FullscreenAdsPluginAndroid : MonoBehaviour
	{
		/// <summary>
		/// Static, so once Setup has found a mopub_id it stays set for the life of the process.
		/// </summary>
		private static bool mopubAvailable = false;

		private static AndroidJavaClass _cb;
		/// <summary>
		/// Created lazily on first use and then reused for every static call.
		/// </summary>
		private static AndroidJavaClass cb
		{
			get
			{
				if (_cb == null) 
				{
					_cb = new AndroidJavaClass("com.chartboost.sdk.Chartboost");
				}
				return _cb;
			}
		}

		private static AndroidJavaClass _mopub;
		private static AndroidJavaClass mopub
		{
			get
			{
				if(_mopub == null)
				{
					_mopub = new AndroidJavaClass("com.lanroro.libs.MopubInterstitial");
				}
				return _mopub;
			}
		}

		FullscreenAdsManager _manager;
		public FullscreenAdsManager manager
		{
			get
			{
				if(_manager == null)
				{
					_manager = GetComponent<FullscreenAdsManager>();
				}
				return _manager;
			}
		}

		void Awake () {
			FullscreenAdsManager._CacheInterstitial += ChartBoost_CacheInterstitial;
			FullscreenAdsManager._CacheMoreGames += ChartBoost_CacheMoreGames;
			FullscreenAdsManager._HasCachedMoreGames += ChartBoost_HasCachedMoreGames;
			FullscreenAdsManager._HasCachedInterstitial += HasCachedInterstitial;
			FullscreenAdsManager._ShowInterstitial += ShowInterstitial;
			FullscreenAdsManager._ShowMoreGames += ChartBoost_ShowMoreGames;

			Setup ();
		}

		/// <summary>
		/// Mirrors Unity pause and resume onto Chartboost's lifecycle calls, in the order onPause
		/// then onStop, and onStart then onResume.
		/// </summary>
		void OnApplicationPause(bool pause)
		{
			if(pause)
				AndroidHelper.RunOnUiThread(() => {
					cb.CallStatic("onPause", AndroidHelper.activity);
					cb.CallStatic("onStop", AndroidHelper.activity);
			});
			else
				AndroidHelper.RunOnUiThread(() => {
					cb.CallStatic("onStart", AndroidHelper.activity);
					cb.CallStatic("onResume", AndroidHelper.activity);
			});
		}

		void OnApplicationQuit()
		{
			cb.CallStatic("onDestroy", AndroidHelper.activity);
		}

		/// <summary>
		/// config must hold app_id and cb_sign, or the indexer throws; name is this GameObject's
		/// name, passed to the native setup as its target.
		/// </summary>
		public void Setup()
		{
			var config = FullscreenAdsManager.config;

			ChartBoost_Setup (name,
			                  config["app_id"],
			                  config["cb_sign"]);

			if(config.ContainsKey("mopub_id")){
				Mopub_Setup(name, config["mopub_id"]);
				mopubAvailable = true;
			}
		}

		private bool HasCachedInterstitial(string location)
		{
			if(ChartBoost_HasCachedInterstitial(location)) return true;
			// mopubAvailable is checked first so the MoPub Java class is not touched here when no
			// mopub_id was configured.
			if(mopubAvailable && Mopub_HasCachedInterstitial()) return true;
			return false;
		}

		private void ShowInterstitial(string location)
		{
			if(ChartBoost_HasCachedInterstitial(location)){
				ChartBoost_ShowInterstitial(location);
				return;
			}

			if(mopubAvailable){
				if(Mopub_HasCachedInterstitial()){
					Mopub_ShowInterstitial();
					return;
				}
			}
			// Neither network has an ad ready, so the call still goes to Chartboost with the same
			// location.
			ChartBoost_ShowInterstitial(location);
		}

		/// <summary>
		/// The wrapper setup runs first, then onCreate, onStart and onResume in that order, the
		/// same tail that OnApplicationPause repeats on resume.
		/// </summary>
		public static void ChartBoost_Setup(string target, string key, string secret)
		{
			AndroidHelper.RunOnUiThread(() => {
				var wrapper = new AndroidJavaClass("com.lanroro.libs.ChartBoost");
				wrapper.CallStatic("setup", AndroidHelper.activity, target, key, secret);
				cb.CallStatic("onCreate", AndroidHelper.activity);
				cb.CallStatic("onStart", AndroidHelper.activity);
				cb.CallStatic("onResume", AndroidHelper.activity);
			});
		}

		public static void Mopub_Setup(string target, string key)
		{
			AndroidHelper.RunOnUiThread(() => {
				mopub.CallStatic("createAds", AndroidHelper.activity, target, key);
			});
		}

		public static void Mopub_CacheInterstitial()
		{
			AndroidHelper.RunOnUiThread(() => {
				mopub.CallStatic("cacheInterstitial", AndroidHelper.activity);
			});
		}

		public static bool Mopub_HasCachedInterstitial()
		{
			// Called synchronously on the calling thread, unlike the UI-thread calls, because the
			// result is needed straight away.
			return mopub.CallStatic<bool>("hasCachedInterstitial");
		}

		public static void Mopub_ShowInterstitial()
		{
			AndroidHelper.RunOnUiThread(() => {
				mopub.CallStatic("showInterstitial", AndroidHelper.activity);
			});
		}

		public static void ChartBoost_CacheMoreGames()
		{
			AndroidHelper.RunOnUiThread(() => {
				// More-games requests always use the fixed location "Default".
				cb.CallStatic("cacheMoreApps", "Default");
			});
		}

		public static void ChartBoost_CacheInterstitial(string location)
		{
			AndroidHelper.RunOnUiThread(() => {
				cb.CallStatic("cacheInterstitial", location);
			});
		}

		public static bool ChartBoost_HasCachedInterstitial(string location)
		{
			return cb.CallStatic<bool>("hasInterstitial", location);
		}

		public static void ChartBoost_ShowInterstitial(string location)
		{
			AndroidHelper.RunOnUiThread(() => {
				cb.CallStatic("showInterstitial", location);
			});
		}

		public static void ChartBoost_ShowMoreGames()
		{
			AndroidHelper.RunOnUiThread(() => {
				cb.CallStatic("showMoreApps", "Default");
			});
		}

		public static bool ChartBoost_HasCachedMoreGames()
		{
			return cb.CallStatic<bool>("hasMoreApps", "Default");
		}

		/// <summary>
		/// These handlers only forward events into the manager, whose static actions then notify
		/// game code.
		/// </summary>
		void Mopub_OnInterstitialDimissed()
		{
			manager.OnInterstitialDimissed();
		}

		void CB_OnMoreGamesDimissed()
		{
			manager.OnMoreGamesDimissed();
		}

		void CB_OnMoreGamesClosed()
		{
			manager.OnMoreGamesClosed();
		}

		void CB_OnInterstitialDimissed()
		{
			manager.OnInterstitialDimissed();
		}

		void CB_OnInterstitialClosed()
		{
			manager.OnInterstitialClosed();
		}

		/// <summary>
		/// When MoPub is set up, a Chartboost cache failure starts a MoPub cache, so
		/// ShowInterstitial can later fall back to it.
		/// </summary>
		void CB_OnInterstitialCacheFailed(string location)
		{
			Debug.Log("cb cached failed at " + location);
			if(mopubAvailable){
				Mopub_CacheInterstitial();
			}
		}

		void CB_OnInterstitialCached()
		{
			Debug.Log("CB_OnInterstitialCached");
		}

		void CB_OnMoreGamesCached()
		{
			Debug.Log("CB_OnMoreGamesCached");
		}

		void Mopub_OnInterstitialCached()
		{
			Debug.Log("Mopub_OnInterstitialCached");
		}
	}
}

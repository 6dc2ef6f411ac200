/*
 * No-op plugin: its Awake fills every manager delegate with stubs so facade calls do not throw,
 * while caching and showing do nothing.
 */
using UnityEngine;

namespace Lanroro
{
	public class FullscreenAdsPluginDefault : MonoBehaviour {
		void Awake()
		{
			FullscreenAdsManager._CacheInterstitial += ChartBoostCacheInterstitial;
			FullscreenAdsManager._CacheMoreGames += ChartBoostCacheMoreGames;
			FullscreenAdsManager._HasCachedMoreGames += ChartBoostHasCachedMoreGames;
			FullscreenAdsManager._HasCachedInterstitial += ChartBoostHasCachedInterstitial;
			FullscreenAdsManager._ShowInterstitial += ChartBoostShowInterstitial;
			FullscreenAdsManager._ShowMoreGames += ChartBoostShowMoreGames;
		}

		public static void ChartBoostCacheMoreGames()
		{
		}

		public static void ChartBoostCacheInterstitial(string location)
		{
		}

		public static bool ChartBoostHasCachedInterstitial(string location)
		{
			// With this, ShowInterstitialImmediate always requests a cache and returns false.
			return false;
		}

		public static void ChartBoostShowInterstitial(string location)
		{
		}

		public static void ChartBoostShowMoreGames()
		{
		}

		public static bool ChartBoostHasCachedMoreGames()
		{
			// Reports more games as cached even though showing them does nothing.
			return true;
		}
	}
}

/*
 * Loads the fullscreen ads config on Awake and attaches the plugin component whose type name the
 * config gives. It then acts as a facade: each public call goes through a static delegate that the
 * plugin fills in during its own Awake. Plugin callbacks come back through the On* methods, which
 * pass them on to the static notification actions for game code. BootStrapper.boots stays raised
 * until the plugin is attached or its type is found missing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Lanroro
{
	public class FullscreenAdsManager : SingletonAuto<FullscreenAdsManager> {

		/// <summary>
		/// These delegates stay null until a plugin subscribes, so calling the matching facade
		/// method before then throws a NullReferenceException.
		/// </summary>
		public static Action _CacheMoreGames;
		public static Action<string> _CacheInterstitial;
		public static Func<string, bool> _HasCachedInterstitial;
		public static Action<string> _ShowInterstitial;
		public static Action _ShowMoreGames;
		public static Func<bool> _HasCachedMoreGames;

		public static Action onInterstitialDimissed;
		public static Action onInterstitialClosed;
		public static Action onMoreGamesDimissed;
		public static Action onMoreGamesClosed;

		public static Dictionary<string, string> config;

		void Awake()
		{
			// A config that can't be parsed leaves the boot counter raised.
			BootStrapper.boots++;

			var data = ConfigManager.Instance.ReadConfig(new ConfigDesc {
				name = "cb_1.0",
				readFormPersist = true,
				readFromRemote = true,
				readFromStreaming = true
			}) as Dictionary<string, object>;
			FullscreenAdsManager.config = SerializeUtils.DeserializeDictionary<string> (
				data,
				SerializeUtils.JsonToObject<string>
				);
			if(FullscreenAdsManager.config == null)
			{
				UnityEngine.Debug.LogError("Can not parse fullscreen ads config!");
				UnityEngine.Application.Quit();
				return;
			}

			// If the name cannot be resolved, no plugin is attached and the delegates above stay
			// unset.
			Type type = Type.GetType(FullscreenAdsManager.config["plugin"]);
			if (type == null)
			{
				BootStrapper.boots--;
				return;
			}

			// AddComponent runs the plugin's Awake at once, and that Awake reads config, so config
			// must already be assigned here.
			gameObject.AddComponent(type);

			BootStrapper.boots--;
		}

		public bool HasCachedInterstitial(string location)
		{
			return _HasCachedInterstitial(location);
		}

		public void ShowInterstitial(string location)
		{
			_ShowInterstitial(location);
		}

		public void CacheInterstitial(string location)
		{
			_CacheInterstitial(location);
		}

		public bool ShowInterstitialImmediate(string location)
		{
			if(HasCachedInterstitial(location))
			{
				ShowInterstitial(location);
				return true;
			}
			CacheInterstitial(location);
			return false;
		}

		public bool HasCachedMoreGames()
		{
			return _HasCachedMoreGames ();
		}

		public void ShowMoreGames()
		{
			_ShowMoreGames();
		}

		public void CacheMoreGames()
		{
			_CacheMoreGames();
		}

		public void OnInterstitialDimissed()
		{
			if(onInterstitialDimissed != null) onInterstitialDimissed();
		}

		public void OnInterstitialClosed()
		{
			if(onInterstitialClosed != null) onInterstitialClosed();
		}

		public void OnMoreGamesDimissed()
		{
			if(onMoreGamesDimissed != null) onMoreGamesDimissed();
		}

		public void OnMoreGamesClosed()
		{
			if(onMoreGamesClosed != null) onMoreGamesClosed();
		}
	}
}

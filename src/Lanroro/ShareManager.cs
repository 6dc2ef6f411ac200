/*
 * Routes share, rate and Weixin requests to a platform plugin chosen by configuration. On Awake it
 * reads the share config, resolves the plugin type by name and adds it as a component. The
 * plugin's Awake fills the static delegate slots, and the public methods here call through them.
 * Weixin page sharing takes two steps: an alert is shown first, and the user's choice comes back
 * by name to OnWeixinChoose, which uses the title and description saved in fields.
 */
using UnityEngine;

using System;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;

namespace Lanroro
{
	public class ShareManager : SingletonAuto<ShareManager>
	{
		/// <summary>
		/// Static slots that the plugin component fills with +=. Share, RateApp and RegisterWeixin
		/// call their slot without a null check, so a plugin must assign them before these methods
		/// run.
		/// </summary>
		public static System.Action<string, string> _Share;
		public static System.Action _RateApp;
		public static System.Action<string> _RegisterWeixin;
		public static System.Func<bool> _CanShareWithWeixin;
		public static System.Action<string, string> _ShareWithWeixin;
		public static System.Action<byte[], string, string> _ShareImage;
		public static System.Action<byte[], string, string> _ShareImageWithWeixin;
		public static System.Action<string, string, string, int> _ShareWebpageWithWeixin;

		public static System.Action onShareDone;
		public static System.Action onRateDone;

		public ShareConfig config;

		void Awake()
		{
			// The shared boot counter stays raised until the plugin step finishes.
			BootStrapper.boots++;
			// The config is parsed by ShareConfig.FromDict, and a null result stops the
			// application.
			config = ConfigManager.Instance.ReadConfig<ShareConfig>(new ConfigDesc
			{ 
				name = "share_1.0",		  
				readFormPersist = true,
				readFromRemote = true,
				readFromStreaming = true 
			}, ShareConfig.FromDict);
			
			if(config == null)
			{
				Debug.LogError("Can not parse share config!");
				Application.Quit();
				return;
			}
			
			// The plugin class name comes from the config. If it does not resolve, no plugin is
			// added and Weixin registration is skipped.
			System.Type plugin = System.Type.GetType(config.plugin);
			if (plugin == null)
			{
				BootStrapper.boots--;
				return;
			}
			
			// Unity runs Awake on a component added to an active object during AddComponent, so
			// the plugin's delegates exist before RegisterWeixin below uses them.
			gameObject.AddComponent(plugin);

			RegisterWeixin();
			
			BootStrapper.boots--;
		}
		public void Share(string text, string url)
		{
			_Share(text, url);
		}
		public void ShareWithURL(string text)
		{
			Share(text, config.share_link);
		}

		public void RateApp()
		{
			_RateApp();
		}

		public void ShowDeveloperPage()
		{
			Application.OpenURL(config.developer_link);
		}
		
		void OnShareDone()
		{
			if(onShareDone != null)
			{
				onShareDone();
			}
		}
		
		void AppiraterWillPresentModalView()
		{
			if(onRateDone != null)
			{
				onRateDone();
			}
		}
		
		public bool CanShareWithWeixin()
		{
			if(_CanShareWithWeixin == null) return false;
			// Without a configured Weixin id this returns false even when the plugin reports
			// support.
			if(string.IsNullOrEmpty(config.weixin_id)) return false;
			return _CanShareWithWeixin();
		}
		
		public void RegisterWeixin()
		{
			// Registration happens only when a Weixin id is configured.
			if(!string.IsNullOrEmpty(config.weixin_id))
			{
				_RegisterWeixin(config.weixin_id);
			}
		}
		
		public void ShareWeixinWithUrl(string text)
		{
			ShareWithWeixin(text, config.share_link);
		}
		
		public void ShareWithWeixin(string text, string url)
		{
			if(_ShareWithWeixin != null)
			{
				_ShareWithWeixin(text, url);
			}
		}

		/// <summary>
		/// Waiting for the end of the frame lets rendering finish before ReadPixels copies the
		/// screen. onDone receives the PNG bytes synchronously. The method then destroys any loaded
		/// Texture2D whose hash code matches the one just made.
		/// </summary>
		public IEnumerator TakeScreenshot(System.Action<byte[]> onDone)
		{
			yield return new WaitForEndOfFrame();

			var width = Screen.width;
			var height = Screen.height;
			var tex = new Texture2D( width, height, TextureFormat.RGB24, false );

			// Read screen contents into the texture
			tex.ReadPixels( new Rect(0, 0, width, height), 0, 0 );
			tex.Apply();
			onDone(tex.EncodeToPNG());

			int hashCode = tex.GetHashCode();
			tex = null;
			System.GC.Collect();
			var textures = FindObjectsOfType<Texture2D>();
			foreach(var t in textures)
			{
				if(t.GetHashCode() == hashCode)
				{
					Destroy(t);
				}
			}
		}

		public IEnumerator ShareScreenshot(string text)
		{
			if(_ShareImage != null)
			{
				byte[] bytes = null;
				// Yielding on the nested coroutine waits for it to finish, so bytes is set before
				// _ShareImage runs.
				yield return StartCoroutine(TakeScreenshot((b)=>{ bytes = b; }));
				_ShareImage(bytes, text, config.share_link);
			}
		}

		public IEnumerator ShareWeixinScreenshot(string text)
		{
			if(_ShareImageWithWeixin != null)
			{
				byte[] bytes = null;
				yield return StartCoroutine(TakeScreenshot((b)=>{ bytes = b; }));
				_ShareImageWithWeixin(bytes, text, config.share_link);
			}
		}

		public void ShareWebpageWithWeixin(string title, string desc)
		{
			if(_ShareWebpageWithWeixin != null)
			{
				// The title and description are kept in fields because the user's choice arrives
				// later in OnWeixinChoose.
				weixinTitle = title;
				weixinDesc = desc;
				// The alert is given this GameObject's name and the method name OnWeixinChoose,
				// which is how the choice is routed back.
				PJUtils.ShowAlert(this.LOCALIZE("Share to Weixin"),
				                         string.Empty,
				                         this.LOCALIZE("Share to Friends"),
				                         this.LOCALIZE("Share to Timeline"),
				                         name,
				                         "OnWeixinChoose");
			}
		}

		string weixinTitle;
		string weixinDesc;
		void OnWeixinChoose(string choose)
		{
			// The string "0" selects type 0. Every other reply, such as "1", selects type 1.
			if(choose == "0")
			{
				_ShareWebpageWithWeixin(config.share_link, weixinTitle, weixinDesc, 0);
			}
			else
			{
				_ShareWebpageWithWeixin(config.share_link, weixinTitle, weixinDesc, 1);
			}
		}
	}
}

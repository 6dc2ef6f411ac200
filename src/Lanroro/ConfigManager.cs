using UnityEngine;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanroro
{
	public class ConfigDesc
	{
		public string name;
		public bool readFormPersist;
		public bool readFromRemote;
		public bool readFromStreaming;
	}

	/// <summary>
	/// Reads the JSON configs: the copy in the persist folder first, else the one shipped in
	/// StreamingAssets. With remoteUrl set, a fresh copy is fetched into persist for the next start.
	/// </summary>
	public class ConfigManager
	{
		static ConfigManager instance;

		/// <summary>Where fresh configs are fetched from, as url + name + ".json"; empty: none are.</summary>
		public string remoteUrl = string.Empty;

		public static ConfigManager Instance
		{
			get
			{
				if(instance == null)
				{
					instance = new ConfigManager();
				}
				return instance;
			}
		}

		/// <summary>
		/// The parsed JSON (Dictionary, List, long, double, bool, string); null when no copy is found
		/// or it isn't JSON.
		/// </summary>
		public object ReadConfig(ConfigDesc desc)
		{
			string fileName = desc.name + ".json";
			string persistPath = Path.Combine(Application.persistentDataPath, fileName);
			string streamingPath = Path.Combine(Application.streamingAssetsPath, fileName);
			object config = null;

			if(desc.readFormPersist && File.Exists(persistPath))
			{
				config = Json.Deserialize(File.ReadAllText(persistPath));
			}
			else if(desc.readFromStreaming && File.Exists(streamingPath))
			{
				config = Json.Deserialize(File.ReadAllText(streamingPath));
			}

			if(desc.readFromRemote && !string.IsNullOrEmpty(remoteUrl))
			{
				FetchRemote(remoteUrl + fileName, persistPath);
			}
			return config;
		}

		public T ReadConfig<T>(ConfigDesc desc, Func<object, object> fromDict) where T : class
		{
			return fromDict(ReadConfig(desc)) as T;
		}

		void FetchRemote(string url, string path)
		{
			Task.Run(async () => {
				try
				{
					using(HttpClient client = new HttpClient())
					{
						string text = await client.GetStringAsync(url);
						Directory.CreateDirectory(Path.GetDirectoryName(path));
						File.WriteAllText(path, text);
					}
				}
				catch(Exception e)
				{
					Debug.Log("Can not fetch config " + url + ": " + e.Message);
				}
			});
		}
	}
}

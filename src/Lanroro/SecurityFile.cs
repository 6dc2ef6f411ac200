using UnityEngine;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lanroro
{
	/// <summary>
	/// A save file in the persist folder, read when constructed (a new T when it is absent or doesn't
	/// load) and written by Save. content goes through toDict/fromDict and Json.
	/// </summary>
	public class SecurityFile<T> where T : class, new()
	{
		public T content;
		string fileName;
		Func<object, object> toDict;

		public SecurityFile(string fileName, Func<object, object> toDict, Func<object, object> fromDict)
		{
			this.fileName = fileName;
			this.toDict = toDict;
			string text = SecurityFileCipher.Read(fileName);
			if(text != null)
			{
				content = fromDict(Json.Deserialize(text)) as T;
			}
			if(content == null)
			{
				content = new T();
			}
		}

		public void Save()
		{
			SecurityFileCipher.Write(fileName, Json.Serialize(toDict(content)));
		}
	}

	/// <summary>
	/// The files are encrypted and signed (AES-GCM, key in code): not plain text on disk, and a changed
	/// file doesn't load.
	/// </summary>
	static class SecurityFileCipher
	{
		static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("Lanroro.SecurityFile.1"));
		const int NonceSize = 12;
		const int TagSize = 16;

		/// <summary>The text, or null when the file is absent or doesn't load.</summary>
		public static string Read(string fileName)
		{
			string path = Path.Combine(Application.persistentDataPath, fileName);
			if(!File.Exists(path)) return null;
			try
			{
				byte[] data = File.ReadAllBytes(path);
				byte[] text = new byte[data.Length - NonceSize - TagSize];
				using(AesGcm aes = new AesGcm(key, TagSize))
				{
					aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), text);
				}
				return Encoding.UTF8.GetString(text);
			}
			catch(Exception e)
			{
				Debug.LogError("Can not load " + fileName + ": " + e.Message);
				return null;
			}
		}

		public static void Write(string fileName, string content)
		{
			byte[] text = Encoding.UTF8.GetBytes(content);
			byte[] data = new byte[NonceSize + TagSize + text.Length];
			RandomNumberGenerator.Fill(data.AsSpan(0, NonceSize));
			using(AesGcm aes = new AesGcm(key, TagSize))
			{
				aes.Encrypt(data.AsSpan(0, NonceSize), text, data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize));
			}
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllBytes(Path.Combine(Application.persistentDataPath, fileName), data);
		}
	}
}

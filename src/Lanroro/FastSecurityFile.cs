using Newtonsoft.Json;

namespace Lanroro
{
	/// <summary>
	/// A save file like SecurityFile, with T serialized whole (its public fields).
	/// </summary>
	public class FastSecurityFile<T> where T : new()
	{
		public T content;
		string fileName;

		public FastSecurityFile(string fileName)
		{
			this.fileName = fileName;
			string text = SecurityFileCipher.Read(fileName);
			if(text != null)
			{
				content = JsonConvert.DeserializeObject<T>(text);
			}
			if(content == null)
			{
				content = new T();
			}
		}

		public void Save()
		{
			SecurityFileCipher.Write(fileName, JsonConvert.SerializeObject(content));
		}
	}
}

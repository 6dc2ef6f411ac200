using UnityEngine;

namespace Lanroro
{
	/// <summary>
	/// Instance is the T placed in the scene; it is found, never created.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T instance;

		public static T Instance
		{
			get
			{
				if(instance == null)
				{
					instance = FindObjectOfType(typeof(T)) as T;
				}
				return instance;
			}
		}
	}
}

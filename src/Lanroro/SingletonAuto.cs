using UnityEngine;

namespace Lanroro
{
	/// <summary>
	/// Instance is the live T; the first read makes a GameObject named after T holding it (its Awake runs
	/// then), kept across level loads.
	/// </summary>
	public class SingletonAuto<T> : Singleton<T> where T : MonoBehaviour
	{
		public static new T Instance
		{
			get
			{
				// Found first, so a read from T's own Awake gets the object being made.
				T instance = Singleton<T>.Instance;
				if(instance == null)
				{
					GameObject go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(go);
					instance = go.AddComponent<T>();
				}
				return instance;
			}
		}
	}
}

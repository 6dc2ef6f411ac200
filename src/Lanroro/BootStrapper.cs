using UnityEngine;

namespace Lanroro
{
	/// <summary>
	/// The game's start, placed in the first scene. Each manager's Awake raises boots and lowers it once
	/// its plugin is attached, or when the plugin named can't be found; when all are back to 0 the next
	/// level loads, once. A manager whose config can't be parsed keeps the game on the boot level.
	/// </summary>
	public class BootStrapper : MonoBehaviour
	{
		public static int boots = 0;
		bool loading = false;

		void Awake()
		{
			MonoBehaviour[] managers = {
				FullscreenAdsManager.Instance,
				GameCenter.Instance,
				ShareManager.Instance,
				StoreManager.Instance
			};
			Debug.Log("Booted " + managers.Length + " managers, " + boots + " not ready");
		}

		void Update()
		{
			if(boots == 0 && !loading)
			{
				loading = true;
				Application.LoadLevel(Application.loadedLevel + 1);
			}
		}
	}
}

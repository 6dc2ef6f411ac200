using UnityEngine;

/// <summary>
/// Reloads the scene on button click events
/// </summary>
[AddComponentMenu("2D Toolkit/Demo/tk2dDemoReloadController")]
public class tk2dDemoReloadController : MonoBehaviour
{
	void Reload () 
	{ 
		// Loading the active scene index restarts this scene from scratch.
		Application.LoadLevel( Application.loadedLevel );
	}
}

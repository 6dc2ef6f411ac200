using UnityEngine;

/// <summary>
/// Used by the demo for the Spinning logo
/// It callbacks on button click events to start and stop spinning
/// </summary>
[AddComponentMenu("2D Toolkit/Demo/tk2dDemoButtonController")]
public class tk2dDemoButtonController : MonoBehaviour
{
	private float spinSpeed = 0.0f;
	
    // Update is called once per frame
    void Update()
    {
		// Rotate takes degrees, so spinSpeed is degrees per second: 4 gives about 4 degrees a
		// second.
		this.transform.Rotate( Vector3.up, spinSpeed * Time.deltaTime );
	}
	
	void SpinLeft() { spinSpeed = 4.0f; }
    void SpinRight() { spinSpeed = -4.0f; }
    void StopSpinning() { spinSpeed = 0.0f; }
}

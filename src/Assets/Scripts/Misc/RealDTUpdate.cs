using UnityEngine;

// On the main camera: the real (unscaled) time of the last frame, for what must go on while the game is paused
// (time scale 0). Read through Useful.RealDT.
public class RealDTUpdate : MonoBehaviour
{
	public float RealDT { get; private set; }

	void Update()
	{
		RealDT = Time.unscaledDeltaTime;
	}
}

/*
 * Cargo whose parachute opens when it drops out and is updated every physics step.
 */
using UnityEngine;


public class CargoItemParachute : CargoItem
{
	[Space(5)]
	public Parachute	Parachute;


	protected override bool DroppedOut
	{
		set
		{
			droppedOut = value;
			if (value)
			{
				Parachute.Deploy();
			}
		}
	}


	protected void FixedUpdate()
	{
		Parachute.UpdateState(Time.fixedDeltaTime, 0f, 0f, 0f);
	}
}

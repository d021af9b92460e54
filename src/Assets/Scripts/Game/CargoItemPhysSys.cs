/*
 * Cargo whose destruction state comes from its physics system.
 */
using UnityEngine;


public class CargoItemPhysSys: CargoItem
{
	[Space(5)]
	public PhysSystem	PhysSystem;
	
	public override bool IsFullyDestroyed
	{
		get
		{
			return PhysSystem.IsFullyDestroyed;
		}
	}
}

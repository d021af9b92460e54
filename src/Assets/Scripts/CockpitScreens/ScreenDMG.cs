/*
 * Colours a set of damage-indicator widgets on a cockpit screen. After the base init it refreshes
 * every configured part once, and again whenever a reported damage is neither None nor OutRunway.
 * A part is painted HealthyColor when the aircraft's malfunction value for its damage type is zero
 * or more, and DamagedColor otherwise.
 */
using UnityEngine;

public class ScreenDMG : ScreenCockpit
{	
	override public void ExplicitInit(PhysSystem physSystem)
	{
		base.ExplicitInit(physSystem);
		aircraft = physSystem as AircraftPhysics;
		RefreshViewOfDamagedParts();
	}
	
	public void SetViewOfDamage(Damageable.DamageData dmgData)
	{
		Damageable.DamageType dmgType = (Damageable.DamageType) dmgData.DamageType;
		if(
			(dmgType != Damageable.DamageType.None) &&
			(dmgType != Damageable.DamageType.OutRunway))
		{
			RefreshViewOfDamagedParts();
		}
	}
	
	void RefreshViewOfDamagedParts()
	{
		foreach(ViewDamagedPart vdp in ViewParts)
		{
			float malFunct = aircraft.GetMalfunction(vdp.DmgType);
			vdp.PartWidget.color = (malFunct >= 0.0f)? HealthyColor: DamagedColor;
		}
	}
	
	[Space(5)]
	public ViewDamagedPart[] ViewParts;
	[System.Serializable] 
	public struct ViewDamagedPart
	{
		public Damageable.DamageType DmgType;
		public UIWidget PartWidget;
	};
	
	public Color HealthyColor;
	public Color DamagedColor;
	
	private AircraftPhysics aircraft;
}

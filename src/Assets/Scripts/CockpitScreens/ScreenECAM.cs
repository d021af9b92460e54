/*
 * Drives one engine display per aircraft engine plus a flaps indicator. ExplicitInit casts the
 * physics system to AircraftPhysics and seeds each engine's shown temperature. Update then maps
 * each engine's RPM every frame onto power and temperature needles and labels. Engines and
 * EnginesDispPrms are matched by index, so the display array needs at least as many entries as the
 * aircraft has engines.
 */
using UnityEngine;

public class ScreenECAM : ScreenCockpit
{
	[System.Serializable]
	public sealed class EngineDisplayParams
	{
		public Transform PowerNeedle;
		public UILabel PowerLabel;
		public UISprite PowerBackDial;
		[Space(4)]
		public UILabel NPRPMLabel; 
		[Space(4)]
		public Transform TempNeedle;
		public UILabel TempLabel;
		[HideInInspector]
		public float CrtTemperature;
	}
	
	[Space(5)]
	public EngineDisplayParams[] EnginesDispPrms;
	
	[Space(5)]
	public float PowerNeedleIdleAngle;
	public float PowerNeedleFullAngle;
	public float TempNeedleMinAngle;
	public float TempNeedleMaxAngle;
	
	[Space(5)]
	public Color ONColor;
	public Color OFFColor;

	[Space(5)]
	public float NPRPMIdle = 625.0f;
	public float NPRPMFull = 884.0f;
	
	public float AmbientTemperature = 15.0f;
	public float IdleTemperature = 472.0f;
	public float FullTemperature = 1064.0f;
	public float LerpTemperature = 0.0008f;

	[Space(5)]
	public Transform Flaps;
	
	private AircraftPhysics aircraft;
	
	override public void ExplicitInit(PhysSystem physSystem)
	{
		base.ExplicitInit(physSystem);
		aircraft = physSystem as AircraftPhysics;
		// Initialize the Temperatures readings to all ambient.
		for(int ii = aircraft.Engines.Length - 1; ii >= 0; ii--)
		{
			AircraftPhysics.EnginePropFan engine = aircraft.Engines[ii];
			float normRPM = engine.GetThrottle(aircraft.EngineIdleRPM, aircraft.EngineFullRPM);
			// A running engine starts at its RPM-based operating temperature, so a screen created
			// while engines run does not start from ambient.
			EnginesDispPrms[ii].CrtTemperature = (engine.RPM == 0.0f)? AmbientTemperature:
				Mathf.Lerp(IdleTemperature, FullTemperature, normRPM);
		}
	}

	void Update()
	{
		float idleRPM = aircraft.EngineIdleRPM;
		for(int ii = aircraft.Engines.Length - 1; ii >= 0; ii--)
		{
			AircraftPhysics.EnginePropFan engine = aircraft.Engines[ii];
			EngineDisplayParams edp = EnginesDispPrms[ii];
			float rpm = engine.RPM;
			float targetTemp; 
			Color dispCol;
			if(rpm != 0.0f)
			{
				float normRPM = engine.GetThrottle(idleRPM, aircraft.EngineFullRPM);
				targetTemp = Mathf.Lerp(IdleTemperature, FullTemperature, normRPM);
				Useful.ChangeTransformLocalEulers(edp.PowerNeedle.transform, Useful.ElemName.Z,
					Mathf.Lerp(PowerNeedleIdleAngle, PowerNeedleFullAngle, normRPM));
				edp.PowerLabel.text = (normRPM * 100.0f).ToString("F1");
				// At or above idle the label maps normalized throttle onto NPRPMIdle..NPRPMFull.
				// Below idle it scales RPM from 0 up to NPRPMIdle, e.g. rpm at 0.4 of idleRPM
				// shows 250 with the defaults.
				edp.NPRPMLabel.text = (rpm >= idleRPM)? Mathf.Lerp(NPRPMIdle, NPRPMFull, normRPM).ToString("F0"):
					Mathf.Lerp(0.0f, NPRPMIdle, rpm/idleRPM).ToString("F0");
				edp.TempLabel.text = edp.CrtTemperature.ToString("F0");
				dispCol = ONColor;
			}
			else
			{
				targetTemp = AmbientTemperature;
				edp.PowerLabel.text = "XX";
				edp.TempLabel.text = "XX";
				edp.NPRPMLabel.text = "XX";
				dispCol = OFFColor;
			}
			// Each frame moves LerpTemperature of the remaining gap, so with 0.0008 the reading
			// needs thousands of frames to approach its target, and the speed depends on frame
			// rate.
			edp.CrtTemperature = Mathf.Lerp(edp.CrtTemperature, targetTemp, LerpTemperature);
			// InverseLerp clamps, so a temperature outside Ambient..Full pins the needle at its
			// min or max angle.
			float normTemp = Mathf.InverseLerp(AmbientTemperature, FullTemperature, edp.CrtTemperature);
			Useful.ChangeTransformLocalEulers(edp.TempNeedle.transform, Useful.ElemName.Z,
									   Mathf.Lerp(TempNeedleMinAngle, TempNeedleMaxAngle, normTemp));
			// Colours and needle visibility change only on an ON/OFF switch, detected by comparing
			// the power label's current colour.
			if(edp.PowerLabel.color != dispCol)
			{
				edp.PowerLabel.color = dispCol;
				edp.TempLabel.color = dispCol;
				edp.NPRPMLabel.color = dispCol;
				// Remove the needles as well.
				bool colOn = (dispCol == ONColor);
				edp.PowerNeedle.gameObject.SetActive(colOn);
				edp.PowerBackDial.enabled = colOn;
				edp.TempNeedle.gameObject.SetActive(colOn);
			}
		}
		// Flaps rotate about Z by the negated product of FlapsPosition and FlapsMaxAngle.
		Useful.ChangeTransformLocalEulers(Flaps, Useful.ElemName.Z, -aircraft.FlapsPosition * aircraft.FlapsMaxAngle);
	}
}

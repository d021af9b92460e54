/*
 * Describes one camera anchor: its flavour, category and group, plus a Params array holding field
 * of view, distance and height in slots 0, 1 and 2. Awake fills a default field of view when
 * Params is empty and derives the capability flags once from Categ, Flavo and Group, so later
 * changes to those fields leave the flags stale. GetPositionWithDistHeight turns distance and
 * height into a camera position, and CanShowHUD filters HUD items by index.
 */
using UnityEngine;

public class CamPivot : MonoBehaviour
{
	[System.Serializable]
	public enum Flavour
	{
		Forward_Floating = 0,
		Rearward_Floating = 1,
		Downward_Floating = 2,
		Track_Rabbit_Floating = 8,
		Forward_Attached_Wide = 10,
		Forward_Attached = 11,
		Rearward_Attached = 12,
		Downward_Attached = 13,
		Front_HUD = 20,
		Front_Top_Attached = 21,
		Tail_Attached = 22,
		Left_Attached = 30,
		Right_Attached = 31,
		Left_Top_Attached = 32,
		Right_Top_Attached = 33,
		Left_Rear_Attached = 34,
		Right_Rear_Attached = 35,
		Underside_Front = 50,
		Underside_Rear = 51,
		Tail_Near = 59,
		Cockpit_Captain = 60,
		Cockpit_Copilot = 61,
		Cockpit_Close_Captain = 62,
		Cockpit_Close_Copilot = 63,
		Cockpit_Instruments = 64,
		Cockpit_Center = 65,
		Cinematic_Static = 80,
		Cinematic_Follow = 81,
		Free_Orbit = 99,
		Special = 100,
		Search_Outside_Far = 110,
		Search_Outside_Close = 111,
		Search_Underside = 112,
		Search_Camera = 113,
		Gunship_Outside_Far = 120,
		Gunship_Outside_Close = 121,
		Gunship_Gun_View = 122,
		Gunship_Cannon1_View = 123,
		Gunship_Cannon2_View = 124,
		Gunship_Underside = 125,
		Gunship_Camera = 126,
		Weapon_Top = 140,
		Weapon_Near = 141,
		Weapon_Behind = 142,
		Cargo_Load = 160,
		Cargo_Drop_Behind = 164,
		Cargo_Hook_Behind = 168,
		Person_Attached = 250,
		Invalid = 255
	}

	public enum Grouping
	{
		AircraftDefault = 0,
		AirCargoTransfer = 1,
		AirCargoAirdrop = 2,
		AirCargoHook = 3,
		AirSearchCam = 4,
		AirGunship = 20,
		AirWeapon = 21,
		VehicleBase = 40,
		ShipBase = 80,
		PersonBase = 200,
		Any = 255
	}

	public enum Category
	{
		Undefined,
		Floating,
		Attached,
		Near,
		Interior,
		Cinematic,
		Special
	}
	
	public const float DefaultFieldOfView = 60.0f;

	public Flavour Flavo = Flavour.Forward_Floating;
	public Category Categ;
	public Grouping Group = Grouping.AircraftDefault;
	public float[] Params;

	/// <summary>
	/// Needs at least one entry, which Awake ensures; PrmDistance and PrmHeight need two and three
	/// entries.
	/// </summary>
	public float FieldOfView
	{
		get { return Params[0]; }
	}
	public float PrmDistance
	{
		get { return Params[1]; }
	}
	public float PrmHeight
	{
		get { return Params[2]; }
	}
	/// <summary>
	/// Reads the same slots as PrmDistance and PrmHeight but yields 0 when the array is too short.
	/// </summary>
	public float PrmElasticity
	{
		get { return Params.Length > 1 ? Params[1] : 0.0f; }
	}
	public float PrmLateralTurnDev
	{
		get { return Params.Length > 2 ? Params[2] : 0.0f; }
	}
	public Vector3 Position
	{
		get { return transform.position; }
	}
	public Quaternion Rotation
	{
		get { return transform.rotation; }
	}
	public Vector3 EulerAngles
	{
		get { return transform.eulerAngles; }
	}
	/// <summary>
	/// Requires the pivot to have a parent.
	/// </summary>
	public Quaternion ParentRotation
	{
		get { return transform.parent.rotation; }
	}
	public Vector3 ForwardAxis
	{
		get { return transform.forward; }
	}
	public Vector3 LateralAxis
	{
		get { return transform.right; }
	}
	public Vector3 UpwardAxis
	{
		get { return transform.up; }
	}
	public bool IsNear
	{
		get;
		private set;
	}
	public bool IsFloating
	{
		get;
		private set;
	}
	public bool IsAttached
	{
		get;
		private set;
	}
	public bool IsZoomable
	{
		get;
		private set;
	}
	public bool CanShowVectorIcon
	{
		get;
		private set;
	}
	public bool VariableClipPlanes
	{
		get;
		private set;
	}

	private void Awake()
	{
		if (Params.Length == 0)
		{
			Params = new float[]
			{
			    DefaultFieldOfView
			};
		}
		// Relies on numeric enum order: in AirSearchCam, flavours after Search_Outside_Close are
		// Search_Underside and Search_Camera; in AirGunship, those after Gunship_Outside_Close are
		// the gun, cannon, underside and camera views.
		IsNear = Categ == Category.Near || Categ == Category.Interior || Flavo == Flavour.Front_HUD ||
				 (Group == Grouping.AirSearchCam && Flavo > Flavour.Search_Outside_Close) ||
				 (Group == Grouping.AirGunship && Flavo > Flavour.Gunship_Outside_Close) ||
		         (Flavo == Flavour.Weapon_Near);
		IsFloating = Categ == Category.Floating || Flavo == Flavour.Cargo_Load ||
					 Flavo == Flavour.Cargo_Drop_Behind || Flavo == Flavour.Cargo_Hook_Behind;
		IsAttached = Categ == Category.Attached;
		// Categ <= Near takes Undefined, Floating, Attached and Near.
		CanShowVectorIcon = (Categ <= Category.Near && Flavo != Flavour.Front_HUD) ||
							Flavo == Flavour.Free_Orbit || Group == Grouping.AirWeapon;
		// Front_HUD is never zoomable, whatever its category.
		IsZoomable = Flavo != Flavour.Front_HUD && (Categ == Category.Floating || IsAttached ||
			         Flavo == Flavour.Cockpit_Captain || Flavo == Flavour.Cockpit_Copilot ||
					 Flavo == Flavour.Cockpit_Center || Flavo == Flavour.Person_Attached);
		VariableClipPlanes = Flavo == Flavour.Search_Underside || Flavo == Flavour.Search_Camera ||
			                 Flavo == Flavour.Person_Attached;
	}

	public Vector3 GetPositionWithDistHeight(bool useDist = true)
	{
		// With fewer than three entries there is no distance or height, so the bare position is
		// returned. With Params {60, 5, 2}, useDist gives 5 units behind and 2 above; without it,
		// only 2 above.
		if (Params.Length < 3)
		{
			return transform.position;
		}
		return useDist
			? transform.position - (Params[1] * transform.forward) + (Params[2] * transform.up)
			: transform.position + (Params[2] * transform.up);
	}

	public bool CanShowHUD(int idxHUD)
	{
		// Interior views and cargo-transfer pivots show no HUD items; the front HUD view hides
		// only item 0.
		if (Categ == Category.Interior || Group == Grouping.AirCargoTransfer)
        {
			return false;
        }
		if (Flavo == Flavour.Front_HUD && idxHUD == 0)
        {
			return false;
        }
		return true;
	}
}

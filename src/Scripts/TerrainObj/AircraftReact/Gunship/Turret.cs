using UnityEngine;

// A gun turret: turns its Barrel (traverse, elevation) toward CrtTarget, leading for the own speed its rounds inherit.
// Driven by its owner (ExplicitUpdate, RotateTurretToward).
public class Turret : MonoBehaviour
{
	public Gun[] Guns;
	public Transform Barrel;
	public float TraverseSpeed = 60f; // degrees per second
	public float ElevationSpeed = 40f; // degrees per second

	[Space(5f)]
	public Transform MeshAmmoCurve; // Ammo feed mesh, kept on the barrel of the turret holding it

	[HideInInspector]
	public Transform CrtTarget;

	public Gun CrtGun
	{ get { return this.Guns[0]; } }

	public Vector3 OwnSpeedOffset {get; private set;}
	public float CrtTraverseAngle {get; private set;}
	public float CrtElevationAngle {get; private set;}


	private void Awake()
	{
		Vector3 localEulers = this.Barrel.localEulerAngles;
		this.CrtTraverseAngle = Useful.ClampAngle180(localEulers.y);
		this.CrtElevationAngle = -Useful.ClampAngle180(localEulers.x);
	}

	public void ExplicitUpdate()
	{
		if(this.CrtTarget == null)
		{ return; }

		// Rounds inherit the own velocity: aim from where it carries them during their flight to the target
		Vector3 barrelPos = this.Barrel.position;
		Vector3 targetPos = this.CrtTarget.position;
		float roundSpeed = this.CrtGun.ProjectileSpeed;
		this.OwnSpeedOffset = roundSpeed > 0f ? this.CrtGun.RigidVelocity * (Vector3.Distance(barrelPos, targetPos) / roundSpeed) : Vector3.zero;

		Vector3 dir = this.Barrel.parent.InverseTransformDirection(targetPos - (barrelPos + this.OwnSpeedOffset));
		float traverseAngle = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
		float elevationAngle = Mathf.Atan2(dir.y, Mathf.Sqrt(dir.x*dir.x + dir.z*dir.z)) * Mathf.Rad2Deg;
		this.RotateTurretToward(traverseAngle, elevationAngle, Time.deltaTime);
	}

	// Returns true once both angles are reached
	public bool RotateTurretToward(float traverseAngle, float elevationAngle, float dt)
	{
		this.CrtTraverseAngle = Useful.ClampAngle180(Mathf.MoveTowardsAngle(this.CrtTraverseAngle, traverseAngle, this.TraverseSpeed*dt));
		this.CrtElevationAngle = Useful.ClampAngle180(Mathf.MoveTowardsAngle(this.CrtElevationAngle, elevationAngle, this.ElevationSpeed*dt));
		this.Barrel.localEulerAngles = new Vector3(-this.CrtElevationAngle, this.CrtTraverseAngle, 0f);

		if(this.MeshAmmoCurve != null)
		{
			this.MeshAmmoCurve.position = this.Barrel.position;
			this.MeshAmmoCurve.rotation = this.Barrel.rotation;
		}

		return Mathf.Abs(Mathf.DeltaAngle(this.CrtTraverseAngle, traverseAngle)) < 0.01f
			&& Mathf.Abs(Mathf.DeltaAngle(this.CrtElevationAngle, elevationAngle)) < 0.01f;
	}
}

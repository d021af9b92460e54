/*
 * Describes something that can be aimed at. MarkTarget builds one from a GameObject by collecting
 * its rigidbody, its damage component and its solid colliders, and by sizing a bounding radius
 * from those colliders. GetLocusRadius then combines that radius with MaxSpeed to bound how far
 * the object can get from its current position within a given time.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class Target
{
	public const float MaxStandardAcc = 10f;
	/// <summary>
	/// Must equal 1/MaxStandardAcc; it turns a speed gap into the seconds needed to close it.
	/// </summary>
	public const float MaxStandardAccInv = 1f/10f;

	public Transform Trans; // Own's optimization
	public Rigidbody Rigid; // Own's optimization
	public Damageable Dmgable; // Own's optimization
	public List<Collider> Colliders; // Own's optimization
	public float Radius; // Own's optimization
	public float MaxSpeed;

	public Vector3 Position
	{
		get { return this.Trans.position; }
	}

	public Vector3 Velocity
	{
		// A target without a rigidbody counts as standing still.
		get { return this.Rigid != null? this.Rigid.velocity : Vector3.zero; }
	}

	/// <summary>
	/// Gives the distance the target can cover in time when it accelerates at MaxStandardAcc from
	/// veloStart up to MaxSpeed, plus Radius. With MaxSpeed 20, veloStart 10 and time 3, the speed
	/// would reach 40, which is over 20. So 1 s of acceleration covers 15 m and 2 s at 20 covers 40
	/// m, giving Radius + 55.
	/// </summary>
	public float GetLocusRadius(float time, float veloStart)
	{
		float veloDasTarget = veloStart + Target.MaxStandardAcc * time;
		if(veloDasTarget > this.MaxSpeed)
		{
			// Clamping at zero means a start speed already above MaxSpeed counts the whole time at
			// MaxSpeed.
			float timeBeforeMaxVelo = Mathf.Max(0f, (this.MaxSpeed - veloStart) * Target.MaxStandardAccInv);
			float timeAfterMaxVelo = time - timeBeforeMaxVelo;
			return this.Radius + 0.5f*(veloStart+this.MaxSpeed)*timeBeforeMaxVelo + this.MaxSpeed*timeAfterMaxVelo;
		}
		return this.Radius + 0.5f*(veloStart+veloDasTarget)*time;
	}


	public static Target MarkTarget(GameObject objTarget, float maxSpeedKmh)
	{
		Rigidbody rigid = objTarget.GetComponent<Rigidbody>();
		Damageable dmgable = objTarget.GetComponent<Damageable>();
		// Objects with neither a rigidbody nor a Damageable are not marked, and the caller gets
		// null.
		if(dmgable == null && rigid == null)
		{ return null; }


		Target target = new Target();
		target.Trans = objTarget.transform;
		target.Rigid = rigid;
		target.Dmgable = dmgable;
		target.Colliders = new List<Collider>();
		Bounds? bounds = null;
		Collider[] childrenColliders = objTarget.GetComponentsInChildren<Collider>(true);
		for(int i=0; i<childrenColliders.Length; i++)
		{
			Collider coll = childrenColliders[i];
			if(coll.isTrigger || coll is WheelCollider)
			{ continue; }

			if(bounds != null)
			{
				Bounds boundsAux = bounds.Value;
				boundsAux.Encapsulate(coll.bounds);
				bounds = boundsAux;
			}
			else
			{ bounds = coll.bounds; }
			
			target.Colliders.Add(coll);
		}

		// Radius is the half-diagonal of the merged bounds of every collider that is neither a
		// trigger nor a wheel collider.
		if(bounds != null)
		{ target.Radius = bounds.Value.extents.magnitude; }
		else
		{
			target.Radius = 2f;
			Debug.LogWarningFormat("Target object {0} has no bounds", objTarget.name);
		}


		// Multiplying by 1/3.6 turns 36 km/h into 10 m/s.
		target.MaxSpeed = maxSpeedKmh * 0.2777778f; // km/h to m/s

		return target;
	}
}

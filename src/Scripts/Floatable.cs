/*
 * Simulates buoyancy for a Rigidbody using box-shaped floaters. Each physics step, a
 * bounding-sphere test against the water height skips bodies that are fully above water. For
 * bodies that reach the water, it applies speed-dependent drag, flags impacts that are too fast,
 * and pushes each submerged floater up in proportion to its estimated underwater cross-section.
 * Each floater slowly loses buoyancy through its sinking status. The class also toggles water
 * masks, plays a splash sound and spawns wreck hit colliders. Damage routed through
 * TryApplyDamage, RuptureFloaters and OnApplyDamageEffect disables floaters, raises sink rates or
 * forces flooding.
 */
using UnityEngine;
#pragma warning disable 618

[RequireComponent(typeof(Rigidbody))]
public class Floatable : ExplicitInitBehaviour, IDamageReceiver {
	public enum WaterDeviceType : byte {
		Rudder,
		Thruster,
		Propeller,
		BowFlap = 10
	}

	[System.Serializable]
	public sealed class WaterDevice {
		public WaterDeviceType DeviceType;
		public Transform Trans;
		public float Fraction;
		public float Param;
		public bool Deactivated {
			// A negative Fraction marks the device as deactivated; setting false leaves it
			// unchanged.
			get { return Fraction < 0f; }
			set { if (value) Fraction = -1f; }
		}
	}

	[System.Serializable]
	public sealed class Floater {
		public Transform Trans;
		public float SinkRate;
		[HideInInspector]
		public Vector3 Extents;
		public Vector3 InclinesCos = new Vector3(0.18f, 0.18f, 0.18f);
		[Range(0f, 0.5f)]
		public float Attenuation = 0.4f;
		public Damageable.DamageType DamageType;
		[HideInInspector]
		public Vector3 DiagonalsLen;

		private float volume;
		private float sectionToVolume;
		private float sinkedStatus;

		public bool Disabled {
			get { return sectionToVolume < 0f; }
			// Any assignment disables the floater, because a negative ratio is the marker.
			set { sectionToVolume = -1f; }
		}

		/// <summary>
		/// Uses the full local scale as the box size. Each DiagonalsLen component is the face
		/// diagonal across the other two axes. Scale (2,1,4) gives volume 8, DiagonalsLen.y √20 ≈
		/// 4.47, and sectionToVolume ≈ 1.79; the extents are then halved to (1,0.5,4/2).
		/// </summary>
		public void Init() {
			Extents = Trans.localScale;
			volume = Extents.x * Extents.y * Extents.z;
			DiagonalsLen = new Vector3(Mathf.Sqrt(Extents.y * Extents.y + Extents.z * Extents.z), Mathf.Sqrt(Extents.x * Extents.x + Extents.z * Extents.z), Mathf.Sqrt(Extents.x * Extents.x + Extents.y * Extents.y));
			float area = Extents.y * DiagonalsLen.y;
			sectionToVolume = volume / area;
			Extents *= 0.5f;
		}

		public float RefreshSinking(float dt, float additionalSinkRate = 0) {
			// A negative dt resets sinking. Otherwise the status rises by dt times the rate,
			// capped at 1; a SinkRate of 0.1 reaches full after 10 seconds.
			if (dt >= 0f) {
				if (additionalSinkRate > 0f && (DamageType == Damageable.DamageType.Full || DamageType == Damageable.DamageType.Back || DamageType == Damageable.DamageType.PartialButDead)) {
					sinkedStatus = Mathf.Clamp01(sinkedStatus + dt * (SinkRate + additionalSinkRate));
				} else {
					sinkedStatus = Mathf.Clamp01(sinkedStatus + dt * SinkRate);
				}
			} else {
				sinkedStatus = 0f;
			}
			return sinkedStatus;
		}

		public float GetUnderwaterVolume(float underwaterSection) {
			// Buoyant volume shrinks linearly with sinking status, reaches zero when fully sunk,
			// and never exceeds the box volume.
			return Mathf.Min((1f - sinkedStatus)* underwaterSection * sectionToVolume, volume);
		}

		public void Rupture(float addSinkRate) {
			SinkRate += addSinkRate;
		}
	}

	public Floater[] Floaters;
	public Transform WaterMask;
	public Transform WaterlineMask;
	[Space(5)]
	public float MaxVSpeed = 50f;
	public float MaxVDeceleration = 120f;
	[Space(5)]
	public float MaxHSpeed = 250f;
	public float MaxHDeceleration = 40f;
	[Space(5)]
	public float DepthOffsetHitCollider = 2f;
	public string WaterSFXParams = "WaterImpact";

	protected Rigidbody ownRigid;
	protected Damageable damageable;
	protected float maxRadius;
	protected float crtWaterY;
	protected float timeAddedWreckHitCollider;
	protected float timeLastAddedSFX;
	private bool inWater;
	protected bool isFlooded;
	protected float additionalSinkRate;

	public bool InWater {
		get { return inWater; }
		protected set {
			inWater = value;
			if (!value) {
				if (WaterMask != null) {
					WaterMask.gameObject.SetActive(false);
				}
				if (WaterlineMask != null) {
					WaterlineMask.gameObject.SetActive(false);
				}
			}
		}
	}

	public bool IsFlooded {
		get { return isFlooded; }
		protected set { isFlooded = value;
			if (WaterMask != null) {
				WaterMask.gameObject.SetActive(!value);
			}
			if (WaterlineMask != null && value) {
				WaterlineMask.gameObject.SetActive(false);
			}
		}
	}



	// ----------------------------- UNITY MESSAGES -----------------------------

	public override void ExplicitInit() {
		// The guard matters because the speed limits are scaled in place; Awake calls this again
		// after any ordered init.
		if (initialized)
			return;
		maxRadius = 0f;
		Vector3 selfPos = transform.position;
		foreach (Floater floater in Floaters) {
			floater.Init();
			// maxRadius is a bounding sphere around the body's origin that encloses every floater
			// box.
			float crtRadius = (floater.Trans.position - selfPos).magnitude + floater.Extents.magnitude;
			if (maxRadius < crtRadius) {
				maxRadius = crtRadius;
			}
		}
		// Scales by 1/3.6, so the default 50 becomes about 13.9.
		MaxVSpeed *= 0.2777778f;
		MaxHSpeed *= 0.2777778f;
		initialized = true;
	}

	protected virtual void Awake() {
		ExplicitInit();
		ownRigid = GetComponent<Rigidbody>();
		damageable = GetComponent<Damageable>();
	}

	protected virtual void FixedUpdate() {
		Vector3 selfPos = transform.position;
		crtWaterY = Useful.UseWorldContainer.GetWaterY(selfPos);
		// If the whole bounding sphere is above water, the body leaves the water. Clearing
		// IsFlooded before InWater leaves both masks hidden.
		if (selfPos.y - maxRadius > crtWaterY) {
			if (InWater) {
				foreach (Floater floater in Floaters) {
					if (!floater.Disabled)
						floater.RefreshSinking(-1f);
				}
				IsFlooded = false;
				InWater = false;
			}
			return;
		}
		float dt = Time.fixedDeltaTime;
		bool damaged = false;
		float vSpeed = 0f;
		float hSpeed = 0f;
		bool newInWater = selfPos.y <= crtWaterY;
		if (InWater) {
			float vDecel;
			float hDecel;
			Vector3 hVelocity = ownRigid.velocity;
			float vSpeedSign = Mathf.Sign(hVelocity.y);
			// vSpeed is the absolute vertical speed; hVelocity holds the full velocity until its y
			// component is zeroed below.
			vSpeed = vSpeedSign * hVelocity.y;
			float vNormalized = vSpeed / MaxVSpeed;
			if (vNormalized > 1f) {
				vDecel = MaxVDeceleration;
				damaged = true;
			} else {
				vDecel = MaxVDeceleration * vNormalized;
			}
			hVelocity.y = 0f;
			hSpeed = hVelocity.magnitude;
			// Horizontal drag grows with the square of speed: at half the limit, the deceleration
			// is a quarter of the maximum.
			float hNormalized = hSpeed * hSpeed / (MaxHSpeed * MaxHSpeed);
			if (hNormalized > 1f) {
				hDecel = MaxHDeceleration;
				damaged = true;
			} else {
				hDecel = MaxHDeceleration * hNormalized;
			}
			hVelocity = hSpeed > 0.000001f ? hVelocity / hSpeed : Vector3.zero;
			// Acceleration mode makes the drag independent of mass. Exceeding either speed limit
			// caps the drag and marks this step as damaging.
			ownRigid.AddForce(-vSpeedSign * vDecel * Vector3.up - hDecel * hVelocity, ForceMode.Acceleration);
		}
		float minZOffset = 0f;
        float sinkRateSum = additionalSinkRate;
        foreach (Floater floater in Floaters) {
			if (floater.Disabled) {
				continue;
			}
			Transform floaterTrans = floater.Trans;
			Vector3 crtReferencePos = floaterTrans.position;
			Vector3 tipVector = floaterTrans.right;
			float crtSign = Mathf.Sign(tipVector.y);
			float crtDotYComp = crtSign * tipVector.y;
			// Each axis shifts the probe toward the lowest corner by its half-extent. The shift
			// ramps from 0 when the axis is level to the full amount once |axis.y| reaches
			// InclinesCos, 0.18 by default.
			float diffZ = floater.Extents.x * Mathf.InverseLerp(0f, floater.InclinesCos.x, crtDotYComp);
			Vector3 vDiffZ = crtSign * diffZ * tipVector;
			tipVector = floaterTrans.up;
			crtSign = Mathf.Sign(tipVector.y);
			crtDotYComp = crtSign * tipVector.y;
			float diffY = floater.Extents.y * Mathf.InverseLerp(0f, floater.InclinesCos.y, crtDotYComp);
			Vector3 vDiffY = crtSign * diffY * tipVector;
			tipVector = floaterTrans.forward;
			crtSign = Mathf.Sign(tipVector.y);
			crtDotYComp = crtSign * tipVector.y;
			float diffX = floater.Extents.z * Mathf.InverseLerp(0f, floater.InclinesCos.z, crtDotYComp);
			Vector3 vDiffX = crtSign * diffX * tipVector;
			Vector3 lowerPos = crtReferencePos - vDiffZ - vDiffY - vDiffX;
            float lowerY = lowerPos.y;
            float diff = lowerY - crtWaterY;
			if (diff < 0f) {
				newInWater = true;
				floater.RefreshSinking(dt, additionalSinkRate);
                sinkRateSum += floater.SinkRate;
                float diffVSectionBelow;
				Vector3 diffVPos;
				// Builds a second box point by flipping the offsets along the axes that drop
				// least. The matching face diagonal serves as the width of the submerged section.
				if (-vDiffZ.y < -vDiffY.y) {
					diffVPos = crtReferencePos + vDiffY + (-vDiffZ.y < -vDiffX.y ? vDiffX - vDiffZ : vDiffZ - vDiffX);
					diffVSectionBelow = -vDiffZ.y < -vDiffX.y ? floater.DiagonalsLen.x : floater.DiagonalsLen.z;
				} else {
					diffVPos = crtReferencePos + vDiffZ + (-vDiffY.y < -vDiffX.y ? vDiffX - vDiffY : vDiffY - vDiffX);
					diffVSectionBelow = -vDiffY.y < -vDiffX.y ? floater.DiagonalsLen.y : floater.DiagonalsLen.z;
				}
				float diffVY = diffVPos.y - crtWaterY;
				float underwaterVolume;
				// When the second point is above water, similar triangles give the wet width.
				// Depth 0.5, height 1.5 and width 4 give a width of 1 and an area of 0.25. When
				// both points are submerged, the area is the average depth times the width.
				if (diffVY > 0.000001f) {
					float ratioElemInWater = -diff / diffVY;
					float diffZ2 = ratioElemInWater * diffVSectionBelow / (1f + ratioElemInWater);
					underwaterVolume = -diff * diffZ2 * 0.5f;
				} else {
					underwaterVolume = -(diff + diffVY) * diffVSectionBelow * 0.5f;
				}
				float ownElemVY = ownRigid.GetPointVelocity(lowerPos).y;
				// While the point is moving down, the force acts at the lowest corner. While it is
				// moving up, the force shifts by Attenuation toward the second point, which damps
				// rocking.
				float attenuation = ownElemVY < 0f ? 1f : 1f - floater.Attenuation;
				Vector3 forcePos = Vector3.Lerp(diffVPos, lowerPos, attenuation);
				ownRigid.AddForceAtPosition(new Vector3(0f, Useful.Gravity * floater.GetUnderwaterVolume(underwaterVolume), 0f), forcePos);
				// Only floaters that take damage contribute their depth to the hit-collider
				// placement.
				if (TryApplyDamage(floater, damaged, vSpeed, hSpeed)) {
					if (minZOffset > diff)
						minZOffset = diff;
				}
			} else {
				floater.RefreshSinking(-1f);
			}
		}
		if (newInWater && !isFlooded) {
            // Any positive sink rate, including additionalSinkRate, counts as flooding. Otherwise
            // the water masks stay shown and the waterline follows the surface.
            if (sinkRateSum > 0f) {
                IsFlooded = true;
            } else {
                if (WaterMask != null) {
                    WaterMask.gameObject.SetActive(true);
                }
                if (WaterlineMask != null) {
                    RefreshWaterlineMask(dt);
                }
            }
		}
		if (InWater != newInWater) {
			if (newInWater) {
				// The splash sound plays on entry, at most once per second.
				if (Time.time - timeLastAddedSFX > 1f) {
					Useful.UseSFXManager.PlaySoundEffect(WaterSFXParams, gameObject, new Vector3(0f, -1f, 0f));
					timeLastAddedSFX = Time.time;
				}
			} else {
                // Leaving the water clears the extra sink rate and the flooded state.
                additionalSinkRate = 0f;
                IsFlooded = false;
			}
			InWater = newInWater;
		}
		// At most one hit collider per second, placed below the deepest damaged floater's depth by
		// DepthOffsetHitCollider.
		if (minZOffset < 0f && Time.time - timeAddedWreckHitCollider > 1f) {
			Vector3 point = selfPos;
			point.y = crtWaterY + minZOffset - DepthOffsetHitCollider;
			Useful.UseDamagedPartsMng.CreateWreckHitCollider(point, transform.forward);
			timeAddedWreckHitCollider = Time.time;
		}
	}

    protected virtual void RefreshWaterlineMask(float dt) {
        if (WaterlineMask.gameObject.activeSelf) {
            Useful.ChangeTransformPos(WaterlineMask, Useful.ElemName.Y, crtWaterY);
            Useful.GetPlanarVector(transform.forward);
            WaterlineMask.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(transform.forward));
        }
    }

	protected virtual bool TryApplyDamage(Floater floater, bool damaged, float vSpeed, float hSpeed) {
        // A damaging impact disables the floater permanently, which removes its buoyancy, and
        // forwards the damage if a Damageable exists.
        if (damaged && floater.DamageType != Damageable.DamageType.None) {
            floater.Disabled = true;
            if (damageable != null) {
                damageable.ApplyDamage(floater.DamageType, Damageable.DamageMsgParam.the_water);
            }
            return true;
        }
        return false;
    }

    public void RuptureFloaters(float addSinkRate) {
        for (int i = 0; i < Floaters.Length; ++i) {
            Floater floater = Floaters[i];
            if (!floater.Disabled) {
                // Only enabled floaters with Full, Back or PartialButDead damage types leak
                // faster.
                if (floater.DamageType == Damageable.DamageType.Full || floater.DamageType == Damageable.DamageType.Back || floater.DamageType == Damageable.DamageType.PartialButDead) {
                    floater.Rupture(addSinkRate);
                }
            }
        }
    }

    public virtual void OnApplyDamageEffect(Damageable.DamageData dmgData) {
        Damageable.DamageType dt = dmgData.DamageType;
        if (dt == Damageable.DamageType.Full || dt == Damageable.DamageType.Back || dt == Damageable.DamageType.PartialButDead) {
            IsFlooded = true;
            // Dropping the mask references stops the InWater and IsFlooded setters from showing
            // them again.
            WaterMask = WaterlineMask = null;
        }
    }
}

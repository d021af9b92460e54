using UnityEngine;

public class CargoHook : ExplicitInitBehaviour {
	#region CONSTANTS
	//of the procedural rope
	private const int NumSections = 3;
	private const int NumVertsPerSection = 8;
	//of the ropes inside hook mesh
	private const int NumSectionsRIH = 8;
	private const int NumSectionsRIHP2 = 4;
	private const int NumVertsPerSectionRIH = 5;
	#endregion

	//the plane config
	public VTOLPhysics VTOLPhys;
	public CargoBay CargoBay;
	//the game objects of the hook
	[Space(5)]
	public CamPivot CamPivotHook;
	public Transform HookDrum;
	public Transform Hook;
	//the procedural mesh for the rope from the plane to the hook
	[Space(5)]
	public Transform SectionProcRope;
	[Space(3)]
	public MeshFilter ProceduralRope;
	public Vector2 UVProceduralRope;
	public Vector3 ClampProceduralRope;
	//the procedural mesh for the ropes in the hook, from the air
	//anchors to the load anchors
	[Space(3)]
	public MeshFilter ProcRopesInHook;
	public Vector2 UVProcRopesInHook;
	public GameObject RopesInHook;
	public Transform[] LocatorsRopesInHook;
	//the prefab of the rope from the plane to the hook
	[Space(5)]
	public GameObject RopePrefab;
	public Vector3 RopeAtachementPos;
	public float ExtendedHookYLocalPos;
	public Vector3 InertiaTensorHooked;

	//some caching and a ref to this behaviour to this behaviour
	private ProxyColliders proxyColl;
	private float originalDrumZAngle;
	private float rotateDrumTimeInv;
	private float originalHookXLocalPos;
	private float originalHookYLocalPos;
	private float extendedHookTimeInv;
	//positive = opening/extending; negative = closing/retracting
	//zero = still, abs > 4 = inop
	private float stepExtendRetract;
	//the door operation object
	private Interior.DoorOperation doorOpHook;

	//the joint that connects the rope end to the plane
	private ConfigurableJoint ropeTopJoint;
	//the joint that connects the hook to the item
	private CharacterJoint ropeHookJoint;
	//the rigidbody of the rope
	private Rigidbody ropeRigid;
	//the hooked item (null if nothing)
	private CargoItem hookedItem;
	//the rigid of the hooked item if there's one
	private Rigidbody hookedRigid;
	//backup original rigidbody parameters
	private float originalDragHooked;
	private Vector3 originalInertiaTensorHooked;
	private float maxDistTillRopeBreakSq;

	//arrays for the procedural mesh
	private static Vector3[] VertsSectionProceduralRope = null;
	private static Vector3[] NormsSectionProceduralRope;
	//arrays for the procedural mesh
	private static Vector3[] VertsSectionProcRopesInHook;
	private static Vector3[] NormsSectionProcRopesInHook;

	//set the values of the parameters in the unity editor.
	public float CamAimTowardHookCoef = 0.57f; //camera rotation angle
	[Space(5)]
	public float MaxAttachDistSq = 0x100;
	public float RadProceduralRope = 0.04f;
	public float RopeFixedHeight = 2f;
	//cargos resize by 2; ref: helicopter unpacking script,
	//check for the distance in unpacked state
	public float StandardHookGndHeight = 3.5f;
	//modified from animation values
	public float DrumRotateSpeed = 60f;
	public float RopeSpoolingSpeed = 15f;
	public float AdjustAnchorSpeed = 10f;
	public float CalmRadBringRopeUnder = 8f;
	[Space(5)]
	public float JointHeight = 28f;
	public float JointLinSpring = 500f;
	public float JointLinDamper = 50f;
	public float JointAngSpring = 100000f;
	public float JointAngDamper = 1f;
	public float JointAngXZLimit = 30f;
	[Space(5)]
	public float DragHooked = 0.1f;
	public float AccBringRopeUnder = 0.02f;
	[Space(5)]
	public float AircraftAddedDragByHook = 0.5f;
	public float AircraftAddedDragByLoad = 8f;

	#region PUBLIC GETTERS SETTERS
	//public properties
	//1 = extending; -1 = retracting; 0 = retracted; 2 = extended
	public int RopeExtendedState {
		get {
			if (stepExtendRetract != 0f) {
				return (int)Mathf.Sign(stepExtendRetract);
			}
			return (ropeRigid != null) ? 2 : 0;
		}
	}
	//to check if one item is hooked
	public bool HasHookedItem { get { return hookedItem != null; } }
	#endregion
	#region SYSTEM FUNCTIONS
	public override void ExplicitInit() {
		if(initialized) { return; }

		proxyColl = VTOLPhys.ProxyColl;
		//cargo bay door op backup
		if(CargoBay != null) {
			doorOpHook = CargoBay.GetHookDoorStatus();
		}
		//drum
		originalDrumZAngle = Useful.ClampAngle180(HookDrum.localEulerAngles.z);
		rotateDrumTimeInv = DrumRotateSpeed / Mathf.Abs(originalDrumZAngle);
		//hook
		originalHookXLocalPos = Hook.localPosition.x;
		originalHookYLocalPos = Hook.localPosition.y;
		extendedHookTimeInv = RopeSpoolingSpeed * 0.5f
						/ Mathf.Abs(ExtendedHookYLocalPos - originalHookYLocalPos);
		//try to match the distances, break scenario is 2.5 times hook length
		maxDistTillRopeBreakSq = Mathf.Pow((Mathf.Abs(ExtendedHookYLocalPos) + JointHeight) * 2.5f, 2f);

		initialized = true;
	}
	private void OnDestroy() {
		//check if there's a rope and destroy it with everything inside
		if(ropeRigid != null) {
			Useful.UseFollowCams.RemReposObject(ropeRigid.transform);
			Destroy(ropeRigid.gameObject);
			ropeRigid = null;
			hookedItem = null; //in case, destroyed by unpacking the plane
		}
		//procedural mesh
		if(ProceduralRope.sharedMesh != null) {
			Destroy(ProceduralRope.sharedMesh);
		}
		//procedural mesh
		if(ProcRopesInHook.sharedMesh != null) {
			Destroy(ProcRopesInHook.sharedMesh);
		}
	}

	//only if anything
	private void LateUpdate() {
		//update the hook, section and the camera
		if(ropeRigid != null) {
			Transform tr = ropeRigid.transform.GetChild(0);
			Hook.position = tr.position;
			Hook.rotation = tr.rotation;
		} else if(stepExtendRetract == 0f) {
			return;
		}
		//update the camera based on the hook gameobject
		Vector3 refDirection = Vector3.down -
			VTOLPhys.transform.up;
		refDirection.Normalize();
		CamPivotHook.transform.position = VTOLPhys.Position +
			refDirection * (-Hook.localPosition.y * CamAimTowardHookCoef);
		//update the procedural mesh
		FillProceduralRopeMesh();
		if(hookedItem != null) {
			if(!hookedItem.IsFullyDestroyed) {
				//update the ropes in hook
				Vector3 itemFwd = hookedItem.transform.forward;
				itemFwd = Useful.GetPlanarVector(
					Hook.InverseTransformDirection(itemFwd), true);
				float angle = Vector3.Angle(Vector3.forward, itemFwd)
					* Mathf.Sign(itemFwd.x);
				Hook.Rotate(Hook.up, angle);
				FillProceduralRopesInHookMesh();
			} else {
				DetachHookedItem();
			}
		}
	}
	//physical system
	private void FixedUpdate() {
		if(VTOLPhys.IsMostlyDestroyed) {
			if(DestroyRope()) {
				ProceduralRope.gameObject.SetActive(false);
				RopesInHook.SetActive(false);
				stepExtendRetract = 0f;
			}
			return;
		}
		//update the rope
		float deltaTime = Time.fixedDeltaTime;
		if(stepExtendRetract == 0) {
			if(ropeRigid != null) {
				float groundHeight = VTOLPhys.GroundDist;
				float crtHeight = ropeTopJoint.linearLimit.limit;
				bool standardHookMove = (groundHeight <= JointHeight + RopeFixedHeight + StandardHookGndHeight)
					&& VTOLPhys.Velo < VTOLPhys.StallSpeed;
				if(hookedItem == null) {
					//straight to the ground and we're slow
					crtHeight = Mathf.Clamp(groundHeight - RopeFixedHeight - StandardHookGndHeight,
						0f, JointHeight);
					crtHeight = Mathf.MoveTowards(ropeTopJoint.linearLimit.limit, crtHeight,
						RopeSpoolingSpeed * deltaTime);
				} else {
					//the ground has special offset
					if(standardHookMove) {
						crtHeight = Mathf.Max(groundHeight - RopeFixedHeight - StandardHookGndHeight, 0f);
						crtHeight = Mathf.MoveTowards(ropeTopJoint.linearLimit.limit, crtHeight,
							RopeSpoolingSpeed * deltaTime);
					} else {
						crtHeight = JointHeight;
					}
					//check if it's not too far until the camera starts to alter the perception
					if(Vector3.SqrMagnitude(hookedItem.transform.position - VTOLPhys.Position)
						< maxDistTillRopeBreakSq) {
						//member rope's anchor on item is based on item; this approach is needed
						//because the center of mass varies with loading weights
						//move the ropeHookJoint's connection on the loaded item
						ropeHookJoint.connectedAnchor = Vector3.MoveTowards(
							ropeHookJoint.connectedAnchor, hookedItem.HookLocator.localPosition,
							AdjustAnchorSpeed * deltaTime);
						//also, to help towing, items can brake the rope if they're too far from the
						//plane, so if the player is returning back to the item, then he will surely be
						//in the neighbourhood of the item, which he wants to hook
					} else {
						DetachHookedItem();
					}
				}
				if(crtHeight != ropeTopJoint.linearLimit.limit) {
					SoftJointLimit sjl = new SoftJointLimit();
					sjl.limit = crtHeight;
					sjl.bounciness = 1f;
					sjl.contactDistance = crtHeight * 0.5f;
					ropeTopJoint.linearLimit = sjl;
				}
				if(!standardHookMove) {
					BringRopeUnder(crtHeight);
				}
				//in any case, if grounded, retract the hook
				if(VTOLPhys.IsGrounded) {
					ExtendRetractHook();
				}
			}
		} else {
			ExecuteExtensionRetraction(deltaTime);
		}
	}
	private void BringRopeUnder(float crtRopeHeight) {
		//store comps
		Transform tr = proxyColl.transform; //faster access
		Vector3 targetMagForce; //hook will be brought on this dir
		Vector3 acc = -VTOLPhys.Acceleration;
		float accDotFwd = Vector3.Dot(acc, tr.forward);
		float accMag = acc.magnitude;
		if(accMag > 1E-3f) {
			if(accDotFwd > 0f) { //discard the z component from the acceleration
				acc -= tr.forward * accDotFwd;
			}
			accDotFwd = Vector3.Dot(acc / accMag, -tr.up);
			targetMagForce = Vector3.down * Useful.Gravity + acc * (accDotFwd + 0.2f) * 0.833f;
			targetMagForce.Normalize();
		} else {
			targetMagForce = Vector3.down;
		}
		//attach rope
		Vector3 attach = tr.TransformPoint(RopeAtachementPos);
		Vector3 ropeUnder = ropeRigid.position;
		//the rope will be moving around where it's its leftmost limit
		float halfRopeHeight = crtRopeHeight * 0.5f;
		accDotFwd = Vector3.Dot(ropeUnder - attach, targetMagForce);
		if(accDotFwd > -halfRopeHeight) {
			accMag = AccBringRopeUnder * (1f + 5f * Mathf.InverseLerp(halfRopeHeight, 0f, accDotFwd));
			float constVerticalOffset;
			Rigidbody affectedRb;
			if(hookedRigid == null) {
				affectedRb = ropeRigid;
				constVerticalOffset = RopeFixedHeight;
			} else {
				//take into account the item height in this ropeUnderYOffset
				affectedRb = hookedRigid;
				constVerticalOffset = RopeFixedHeight + StandardHookGndHeight;
			}
			accDotFwd = constVerticalOffset + Mathf.Clamp(halfRopeHeight, crtRopeHeight, accDotFwd);
			Vector3 trans = attach + targetMagForce * accDotFwd - ropeUnder;
			float accDist = trans.magnitude;
			float interpolator = Mathf.InverseLerp(CalmRadBringRopeUnder * 0.3f,
				CalmRadBringRopeUnder, accDist);
			affectedRb.AddForce(trans * accDist * interpolator * accMag,
				ForceMode.Acceleration);
		}
	}
	#endregion
	#region FUNCTIONS CALLED BY CARGO
	//called by code to extend, retract and detach hooks
	public bool ExtendRetractHook() {
		//check if it isn't occupied or mostly destroyed
		if(VTOLPhys.IsMostlyDestroyed) {
			return false;
		}
		int resultingState = RopeExtendedState;
		if(resultingState == 0) {
			//parked, extend?
			if(VTOLPhys.IsGrounded) {
				Useful.UseWarningMessage(WarningsDisplay.WarnType.CantDeployHookLanded);
				return false;
			}
			//or check cargo bay items?
			if((CargoBay != null) && (CargoBay.Items.Count > 0)) {
				Useful.UseWarningMessage(WarningsDisplay.WarnType.CantDeployHookCargoBay);
				return false;
			}
			//ok, let's go
			stepExtendRetract = 1f;
			if(doorOpHook != null) {
				doorOpHook.OpenClose(true, false);
			}
		} else if(resultingState == 2) {
			//started, retract
			stepExtendRetract = -1f;
			DetachHookedItem();
		} else {
			return false; //busy?
		}
		return true;
	}
	//special method to be called in the extenstion/retraction process
	private void ExecuteExtensionRetraction(float dt) {
		if(stepExtendRetract > 0f) {
			//extend
			if(stepExtendRetract < 2f) {
				//1: rotate the drum
				stepExtendRetract += dt * rotateDrumTimeInv;
				if(stepExtendRetract >= 2f) {
					stepExtendRetract = 2f;
				}
				//rotate
				HookDrum.localEulerAngles = new Vector3(0f, 0f,
					Mathf.Lerp(originalDrumZAngle, 0f, stepExtendRetract - 1f));
			} else if(stepExtendRetract == 2f) {
				//2: wait until the door is open
				if(doorOpHook == null ||
					(doorOpHook.CrtDoorState == Interior.DoorState.Open)) {
					ProceduralRope.gameObject.SetActive(true);
					stepExtendRetract += 1f;
					if(doorOpHook != null) {
						//set the status to jammed now to prevent spoofing
						doorOpHook.CrtDoorState = Interior.DoorState.JammedOpen;
					}
				}
			} else if(stepExtendRetract < 4f) {
				//3: extend the hook
				stepExtendRetract += dt * extendedHookTimeInv;
				if(stepExtendRetract >= 4f) {
					stepExtendRetract = 4f;
				}
				//lerp the hook on its axis
				Hook.localPosition = new Vector3(originalHookXLocalPos,
					Mathf.Lerp(originalHookYLocalPos, ExtendedHookYLocalPos,
							stepExtendRetract - 3f), 0f);
			} else {
				stepExtendRetract = 0f;
				//create rope
				CreateRope();
			}
		} else if(stepExtendRetract == -1f) {
			//retract, put rope under plane
			float crtHeight = Mathf.MoveTowards(ropeTopJoint.linearLimit.limit,
				0f, RopeSpoolingSpeed * dt);
			SoftJointLimit sjl = new SoftJointLimit();
			sjl.limit = crtHeight;
			sjl.bounciness = 1f;
			sjl.contactDistance = crtHeight * 0.5f;
			ropeTopJoint.linearLimit = sjl;
			if(Mathf.Approximately(crtHeight, 0f)) {
				stepExtendRetract = -2f;
				//disable rope
				DestroyRope();
				Hook.localPosition = new Vector3(originalHookXLocalPos,
					ExtendedHookYLocalPos, 0f);
				Hook.localRotation = Quaternion.identity;
			}
		} else if(stepExtendRetract > -3f) {
			//retract hook
			stepExtendRetract -= dt * extendedHookTimeInv;
			if(stepExtendRetract <= -3f) {
				ProceduralRope.gameObject.SetActive(false);
				stepExtendRetract = -3f;
			}
			//lerp the hook on its axis
			Hook.localPosition = new Vector3(originalHookXLocalPos,
				Mathf.Lerp(originalHookYLocalPos, ExtendedHookYLocalPos, 3f + stepExtendRetract), 0f);
		} else if(stepExtendRetract == -3f) {
			//close the door
			if(doorOpHook != null) {
				doorOpHook.CrtDoorState = Interior.DoorState.Open;
				doorOpHook.OpenClose(false, false);
			}
			stepExtendRetract = -4f;
		} else if(stepExtendRetract > -5f) {
			//rotate the drum
			stepExtendRetract -= dt * rotateDrumTimeInv;
			if(stepExtendRetract <= -5f) {
				stepExtendRetract = -5f;
			}
			//rotate
			HookDrum.localEulerAngles = new Vector3(0f, 0f,
				Mathf.Lerp(originalDrumZAngle, 0f, 5f + stepExtendRetract));
		} else {
			stepExtendRetract = 0f;
		}
	}

	//create rope
	private void CreateRope() {
		//spawn the rope
		GameObject go = (GameObject)GameObject.Instantiate(RopePrefab,
			proxyColl.transform.TransformPoint(RopeAtachementPos), proxyColl.transform.rotation);
		//it has a hook gameobject that also drives its rotation
		ropeRigid = go.GetComponent<Rigidbody>();
		ropeRigid.velocity = VTOLPhys.Velocity;
		//the rope is connected via a configurable joint with this rigidbody
		ropeTopJoint = go.AddComponent<ConfigurableJoint>();
		ropeTopJoint.autoConfigureConnectedAnchor = false;
		ropeTopJoint.connectedBody = proxyColl.OwnRigid;
		ropeTopJoint.connectedAnchor = RopeAtachementPos;
		ropeTopJoint.anchor = Vector3.zero;
		ropeTopJoint.axis = Vector3.forward;
		ropeTopJoint.secondaryAxis = Vector3.up;
		ropeTopJoint.xMotion = ropeTopJoint.zMotion = ConfigurableJointMotion.Locked;
		ropeTopJoint.yMotion = ConfigurableJointMotion.Limited;
		ropeTopJoint.angularXMotion = ropeTopJoint.angularZMotion = ConfigurableJointMotion.Limited;
		ropeTopJoint.angularYMotion = ConfigurableJointMotion.Locked;
		SoftJointLimit sjl = new SoftJointLimit();
		SoftJointLimitSpring sjls = new SoftJointLimitSpring();
		sjls.spring = JointLinSpring;
		sjls.damper = JointLinDamper;
		ropeTopJoint.linearLimitSpring = sjls;
		sjl.limit = 0f; //the rope is extended/retracted via this config
		sjl.bounciness = 1f;
		sjl.contactDistance = 0f;
		ropeTopJoint.linearLimit = sjl;
		sjls.spring = JointAngSpring;
		sjls.damper = JointAngDamper;
		ropeTopJoint.angularXLimitSpring = sjls;
		ropeTopJoint.angularYZLimitSpring = sjls;
		sjl.limit = -JointAngXZLimit;
		sjl.bounciness = 0f;
		sjl.contactDistance = 0f;
		ropeTopJoint.lowAngularXLimit = sjl;
		sjl.limit = JointAngXZLimit;
		ropeTopJoint.highAngularXLimit = sjl;
		ropeTopJoint.angularZLimit = sjl;
		ropeTopJoint.enableCollision = false;
		ropeTopJoint.enablePreprocessing = false;
		//it has to be updated in the late update, based on this hook
		Useful.UseFollowCams.AddReposObject(go.transform);
		//add cargo to this plane
		VTOLPhys.AdditionalDragFactor += AircraftAddedDragByHook;
	}
	//called from the outside and destroy the rope
	private bool DestroyRope() {
		//check if the rope exists
		if(ropeRigid != null) {
			//detach anything attached
			DetachHookedItem();
			//no longer update the rope
			Useful.UseFollowCams.RemReposObject(ropeRigid.transform);
			//destroy
			Destroy(ropeRigid.gameObject);
			ropeRigid = null;
			ropeTopJoint = null;
			//remove cargo from this plane
			VTOLPhys.AdditionalDragFactor -= AircraftAddedDragByHook;
			return true;
		}
		return false;
	}
	//called by the pawn input, to attach it to a cargo element
	public void AttachDetachHook() {
		//function only for moving ropes
		if(ropeRigid == null) {
			return;
		}
		if(hookedItem == null) {
			//OK; attach item
			//1. select any item in the mission scene within the MaxAttachDist
			Vector3 cacheRopeHookPos = ropeRigid.transform.GetChild(0).position; //minor speedup
			//2. get the objects in the mission
			float bestDist = MaxAttachDistSq;
			CargoItem[] missionCargos = Useful.UseCrtMission.GetComponentsOfMissionObjects<CargoItem>();
			for(int i = missionCargos.Length - 1; i >= 0; --i) {
				CargoItem cg = missionCargos[i];
				//3. check if it has a hook locator
				if((cg.HookLocator == null)
					//hooking must be out of the cargo bay
					|| (cg.InsideCargoBay != null)
					//it must not be transfering or dropping
					|| cg.InTransfer || cg.InDropOut
					//and it shouldn't be destroyed, but again, in case
					|| cg.IsFullyDestroyed) {
					continue;
				}
				//4. check its distance from the player hook
				float itemHookDistSq = Vector3.SqrMagnitude(
					cacheRopeHookPos - cg.transform.position);
				if(itemHookDistSq < bestDist) {
					//5. it must not have a parachute still attached or deployed
					Parachute pch = cg.GetComponent<Parachute>();
					if((pch == null) || (pch.CrtState == Parachute.State.Idle)) {
						//6. it shouldn't be passengers hand baggage
						Controllable ctr = cg.GetComponent<Controllable>();
						if((ctr == null) || (((byte)ctr.Limited & 0xE0) == 0)) {
							bestDist = itemHookDistSq;
							hookedItem = cg;
						}
					}
				}
			}
			//6. if found one
			if(hookedItem != null) {
				//6.1: change the rigid's params
				hookedRigid = hookedItem.GetComponent<Rigidbody>();
				SetResetHookedRigidParams();
				//6.2: attach a joint between the hook and the item, using hook locator
				ropeHookJoint = ropeRigid.gameObject.AddComponent<CharacterJoint>();
				ropeHookJoint.autoConfigureConnectedAnchor = false;
				ropeHookJoint.connectedBody = hookedRigid;
				ropeHookJoint.connectedAnchor = hookedItem.transform.InverseTransformPoint(cacheRopeHookPos);
				ropeHookJoint.anchor = ropeHookJoint.transform.InverseTransformPoint(cacheRopeHookPos);
				ropeHookJoint.axis = Vector3.forward;
				ropeHookJoint.swingAxis = Vector3.right;
				SoftJointLimit sjl = new SoftJointLimit();
				sjl.limit = -120f;
				sjl.bounciness = 0f;
				sjl.contactDistance = 0f;
				ropeHookJoint.lowTwistLimit = sjl;
				sjl.limit = 120f;
				ropeHookJoint.highTwistLimit = sjl;
				ropeHookJoint.swing1Limit = sjl;
				ropeHookJoint.swing2Limit = sjl;
				ropeHookJoint.enableCollision = false;
				ropeHookJoint.enablePreprocessing = false;
				//6.3: update the hooked item visually
				RopesInHook.SetActive(true);
				FillProceduralRopesInHookMesh();
				//6.4: take into account for the plane drag
				VTOLPhys.AdditionalDragFactor += AircraftAddedDragByLoad;
			} else {
				Useful.UseWarningMessage(WarningsDisplay.WarnType.NoItemToHookToNear);
			}
		} else {
			//1: check if it is attached
			DetachHookedItem();
		}
	}
	//detaches the hooked item from the rope
	private void DetachHookedItem() {
		//check if it's one item attached and detach it
		if(hookedItem != null) {
			//6.2 scrap it the variables
			Destroy(ropeHookJoint);
			ropeHookJoint = null;
			//6.1: reset the hooked item rigidbody's params
			SetResetHookedRigidParams(true);
			hookedRigid = null;
			hookedItem = null;
			RopesInHook.SetActive(false);
			//6.4: take into account for the plane drag
			VTOLPhys.AdditionalDragFactor -= AircraftAddedDragByLoad;
		}
	}
	//reset hooked rigidbody default params
	private void SetResetHookedRigidParams(bool reset = false) {
		Rigidbody rb = hookedRigid;
		if(!reset) {
			//6.1.1: sync the rigid physics params with the players's rigid
			//store old values
			originalDragHooked = rb.drag;
			//set the drag to a special value, when the item is hooked
			rb.drag = DragHooked;
			//inertia tensors in the unity editor should be set for all items such that
			//they still hang from the rope
			originalInertiaTensorHooked = rb.inertiaTensor;
			rb.inertiaTensor = InertiaTensorHooked;
		} else {
			rb.drag = originalDragHooked;
			rb.inertiaTensor = originalInertiaTensorHooked;
			//let the item's physics system reset its own params
			PhysSystem crtSys = rb.GetComponent<PhysSystem>();
			if(crtSys != null) {
				crtSys.ResetRigidbodyParams();
			}
		}
	}
	#endregion
	#region PROCEDURAL MESH METHODS
	//fill the mesh vertices positions and normals with the new values
	//mesh is positions at the local editor position of rope's game object
	private void FillProceduralRopeMesh() {
		Vector3[] vertices, normals;
		Mesh rm;
		if(ProceduralRope.sharedMesh == null) {
			if(VertsSectionProceduralRope == null) {
				//create 8 points of a circle section of the rope
				//stored to speed up later section creation
				VertsSectionProceduralRope = new Vector3[NumVertsPerSection];
				NormsSectionProceduralRope = new Vector3[NumVertsPerSection];
				//rotation witth phased angle
				float angularOffset = 45f * 0.5f;
				Vector2 facingUpDir = Vector2.up;
				const float angFromTo = 360f / NumVertsPerSection;
				for(int i = 0; i < NumVertsPerSection; ++i) {
					Vector2 vr = Useful.RotateVector2D(facingUpDir, angularOffset);
					Vector3 unitVec3 = new Vector3(vr.x, vr.y, 0f);
					VertsSectionProceduralRope[i] = unitVec3 * RadProceduralRope;
					NormsSectionProceduralRope[i] = unitVec3;
					angularOffset += angFromTo;
				}
			}
			//no one, create new mesh
			rm = new Mesh();
			ProceduralRope.mesh = rm;
			//rope + hook + hook to rope connector
			vertices = new Vector3[NumVertsPerSection * NumSections];
			normals = new Vector3[NumVertsPerSection * NumSections];
			//paste in the first two sections of the rope (first is static wrt. hook position
			//second one connects to the second section
			for(int v = NumVertsPerSection - 1; v >= 0; --v) {
				vertices[v] = VertsSectionProceduralRope[v];
				normals[v] = NormsSectionProceduralRope[v];
			}
			//the rest will be paste in the section calculation
			FillRopeSections(vertices, normals);

			//prepare uvs
			Vector2[] uvs = new Vector2[NumVertsPerSection * NumSections];
			for(int i = uvs.Length - 1; i >= 0; --i) {
				uvs[i] = UVProceduralRope;
			}

			//create triangles
			//no triangles for the last section (disassembling pillars)
			const int numTris = (NumVertsPerSection * 6) * (NumSections - 1);
			int[] triangles = new int[numTris];
			//both cross sections on the right and left are unnecessary
			int crTrg = 0, vertFirstSection = 0, vertSecSection;
			for(int sp = 1; sp < NumSections; ++sp) {
				//create a loop to handle connecting the first half of the section
				//up to the ending part
				vertSecSection = vertFirstSection;
				for(int kk = 0; kk < NumVertsPerSection - 1; ++kk) {
					//2 triangles for each vertices in the half planar face
					triangles[crTrg] = vertFirstSection;
					triangles[crTrg + 1] = vertFirstSection + NumVertsPerSection;
					triangles[crTrg + 2] = vertFirstSection + NumVertsPerSection + 1;
					triangles[crTrg + 3] = vertFirstSection;
					triangles[crTrg + 4] = vertFirstSection + NumVertsPerSection + 1;
					triangles[crTrg + 5] = vertFirstSection + 1;
					++vertFirstSection;
					crTrg += 6;
				}
				//now close after the loop, connecting the loop's ending with the beginning
				triangles[crTrg] = vertFirstSection;
				triangles[crTrg + 1] = vertFirstSection + NumVertsPerSection;
				triangles[crTrg + 2] = vertSecSection + NumVertsPerSection;
				triangles[crTrg + 3] = vertFirstSection;
				triangles[crTrg + 4] = vertSecSection + NumVertsPerSection;
				triangles[crTrg + 5] = vertSecSection;
				crTrg += 6;
				++vertFirstSection;
			}

			//push changes
			rm.vertices = vertices;
			rm.normals = normals;
			rm.uv = uvs;
			rm.triangles = triangles;
			//recalc bounds
			rm.bounds = new Bounds(Vector3.zero, Vector3.one * (JointHeight * 3f));
		} else {
			rm = ProceduralRope.sharedMesh;
			vertices = rm.vertices;
			normals = rm.normals;
			FillRopeSections(vertices, normals);
			rm.vertices = vertices;
			rm.normals = normals;
		}
	}
	//paste in the values of the vertices and normals arrays in the rest of the sections
	private void FillRopeSections(Vector3[] vertices, Vector3[] normals) {
		//calc constant values
		Transform ropeTr = ProceduralRope.transform;
		Matrix4x4 worldToRope = ropeTr.worldToLocalMatrix; //get the matrix to convert from global to local
		Transform planeTr = proxyColl.transform;
		//convert first rope pos in global to local pos
		Vector3 ropeFirstPos = planeTr.InverseTransformPoint(ropeTr.position);
		Vector3 ropeEndPos = RopeAtachementPos; //local position on the plane
		ropeEndPos.y = ClampProceduralRope.y; //local ropeHook pos
		//second rope pos
		Vector3 hookLocalPos = planeTr.InverseTransformPoint(Hook.position);
		//forward
		Vector3 forwardDir = (hookLocalPos - ropeFirstPos).normalized;
		//first rope dir (assume no x and z dirs)
		if(hookLocalPos.y < ropeEndPos.y - 1f) {
			float dist = ropeFirstPos.y - ropeEndPos.y;
			ropeEndPos.x = Mathf.Clamp(ropeFirstPos.x + dist * forwardDir.x,
				-ClampProceduralRope.x, ClampProceduralRope.x);
			ropeEndPos.z = Mathf.Clamp(ropeFirstPos.z + dist * forwardDir.z,
				-ClampProceduralRope.z, ClampProceduralRope.z);
		} else if(ropeRigid != null) {
			ropeEndPos.x = Mathf.Clamp(hookLocalPos.x,
				-ClampProceduralRope.x, ClampProceduralRope.x);
			ropeEndPos.z = Mathf.Clamp(hookLocalPos.z,
				-ClampProceduralRope.z, ClampProceduralRope.z);
		} else {
			//eliminate the central point
			ropeEndPos = (ropeFirstPos + hookLocalPos) * 0.5f;
		}
		//transfer into the global position; local position will be calculated later
		SectionProcRope.position = planeTr.TransformPoint(ropeEndPos);
		//plus the direction from the plane
		SectionProcRope.rotation = Quaternion.LookRotation(-HookDrum.up + forwardDir,
			HookDrum.forward); //full lock on forward directions
		//get the matrix that brings to local the collider given the local matrix
		//from world to rope times
		Matrix4x4 localToCrtRopeGlobal = worldToRope * SectionProcRope.localToWorldMatrix;
		//paste the values in the rest of the arrays
		int crtIdxVert;
		//from and length are invariant to the offset from
		//one section below the first one; next loop section generates values for two sec below
		for(int from = 1, idxVert = NumVertsPerSection; from < NumSections; ++from) {
			for(int v = 0; v < NumVertsPerSection; v++) {
				crtIdxVert = idxVert + v;
				vertices[crtIdxVert] = localToCrtRopeGlobal.MultiplyPoint3x4(VertsSectionProceduralRope[v]);
				normals[crtIdxVert] = localToCrtRopeGlobal.MultiplyVector(NormsSectionProceduralRope[v]);
			}
			//handle the last section here, close the mesh looking to the hook (first rotation)
			SectionProcRope.position = Hook.position;
			SectionProcRope.rotation = Quaternion.LookRotation(-Hook.up, SectionProcRope.up);
			localToCrtRopeGlobal = worldToRope * SectionProcRope.localToWorldMatrix;
			//but we need to skip the last section (only NumSections - 1 allowed)
			idxVert += NumVertsPerSection;
		}
	}

	//update the mesh of the procedural ropes that connect both ends of the hook
	private void FillProceduralRopesInHookMesh() {
		Vector3[] vertices, normals;
		Mesh rm;
		if(ProcRopesInHook.sharedMesh == null) {
			//create
			if(VertsSectionProcRopesInHook == null) {
				//create the mesh section once, it is static
				Vector3[] sectionMesh = new Vector3[NumSectionsRIHP2 + 1];
				Vector3[] normalsMesh = new Vector3[NumSectionsRIHP2 + 1];
				float hookSize = 0.04f;
				//1: build in unit-space order
				sectionMesh[0] = new Vector3(0f, 0f, hookSize);
				sectionMesh[1] = sectionMesh[0];
				sectionMesh[2] = new Vector3(hookSize / 2f, 0f, 0f);
				sectionMesh[3] = new Vector3(0f, 0f, -hookSize);
				sectionMesh[4] = sectionMesh[3];
				//rotate in base to the idea of normals in all surface
				Vector3 v = Vector3.Normalize(Useful.RotateVectorInPlane90(
					sectionMesh[1] - sectionMesh[2], 1f));
				normalsMesh[0] = Vector3.left;
				normalsMesh[1] = v;
				normalsMesh[2] = Vector3.right;
				normalsMesh[3] = new Vector3(v.x, 0f, -v.z);
				normalsMesh[4] = Vector3.left;
				//copy
				VertsSectionProcRopesInHook = sectionMesh;
				NormsSectionProcRopesInHook = normalsMesh;
			}
			//no one, create new mesh
			rm = new Mesh();
			ProcRopesInHook.mesh = rm;
			//each link is self enclosed
			vertices = new Vector3[NumVertsPerSectionRIH * NumSectionsRIH];
			normals = new Vector3[NumVertsPerSectionRIH * NumSectionsRIH];
			//paste in the first two sections of the rope (first is static wrt. hook position
			//second one connects to the second section
			FillRopesInHookSections(vertices, normals, LocatorsRopesInHook, 0);
			//the rest will be paste in the section calculation
			FillRopesInHookSections(vertices, normals, hookedItem.RopeLocators,
				NumVertsPerSectionRIH * NumSectionsRIHP2);

			//prepare uvs
			Vector2[] uvs = new Vector2[NumVertsPerSectionRIH * NumSectionsRIH];
			for(int i = uvs.Length - 1; i >= 0; --i) {
				uvs[i] = UVProcRopesInHook;
			}

			//create triangles
			//each link connects its hook section to its item section
			int numTris = (NumVertsPerSectionRIH - 2) * 6 * NumSectionsRIHP2;
			int[] triangles = new int[numTris];
			int crTrg = 0, vertFirstSection = 0, vertSecSection;
			//offset from a hook section to its item section
			const int sectionOffset = NumVertsPerSectionRIH * NumSectionsRIHP2;
			for(int sp = 0; sp < NumSectionsRIHP2; ++sp) {
				vertSecSection = vertFirstSection;
				//skip the doubled vertex
				++vertFirstSection;
				for(int kk = 0; kk < NumVertsPerSectionRIH - 3; ++kk) {
					//2 triangles for each vertices in the half planar face
					triangles[crTrg] = vertFirstSection;
					triangles[crTrg + 1] = vertFirstSection + sectionOffset;
					triangles[crTrg + 2] = vertFirstSection + sectionOffset + 1;
					triangles[crTrg + 3] = vertFirstSection;
					triangles[crTrg + 4] = vertFirstSection + sectionOffset + 1;
					triangles[crTrg + 5] = vertFirstSection + 1;
					++vertFirstSection;
					crTrg += 6;
				}
				//skip the doubled vertex
				++vertFirstSection;
				//now close after the loop, connecting the loop's ending with the beginning
				triangles[crTrg] = vertFirstSection;
				triangles[crTrg + 1] = vertFirstSection + sectionOffset;
				triangles[crTrg + 2] = vertSecSection + sectionOffset;
				triangles[crTrg + 3] = vertFirstSection;
				triangles[crTrg + 4] = vertSecSection + sectionOffset;
				triangles[crTrg + 5] = vertSecSection;
				crTrg += 6;
				++vertFirstSection;
			}

			//push changes
			rm.vertices = vertices;
			rm.normals = normals;
			rm.uv = uvs;
			rm.triangles = triangles;
			//recalc bounds
			rm.bounds = new Bounds(Vector3.zero, Vector3.one * (StandardHookGndHeight * 8f));
		} else {
			rm = ProcRopesInHook.sharedMesh;
			vertices = rm.vertices;
			normals = rm.normals;
			//only hooked item ropes require dynamic
			FillRopesInHookSections(vertices, normals, hookedItem.RopeLocators,
				NumVertsPerSectionRIH * NumSectionsRIHP2);
			rm.vertices = vertices;
			rm.normals = normals;
		}
	}
	//paste in the values of the vertices and normals arrays in the rest of the sections
	private void FillRopesInHookSections(Vector3[] vertices, Vector3[] normals,
		Transform[] locators, int idxVert = NumVertsPerSectionRIH * NumSectionsRIHP2) {
		//caching variables (warn: matrix4x4 are structs)
		Matrix4x4 worldToMesh = ProcRopesInHook.transform.worldToLocalMatrix;
		//paste the values in the rest of the arrays
		Matrix4x4 localToMeshCrtSecGlobal;
		//each link occupies 5 vertices, so for the other part of the loops
		for(int kk = 0; kk < NumSectionsRIHP2; ++kk) {
			//handle the section joint
			SectionProcRope.position = locators[kk].position;
			SectionProcRope.rotation = locators[kk].rotation;
			localToMeshCrtSecGlobal = worldToMesh * SectionProcRope.localToWorldMatrix;
			for(int v = 0; v < NumVertsPerSectionRIH; v++) {
				vertices[idxVert + v] = localToMeshCrtSecGlobal.MultiplyPoint3x4(
					VertsSectionProcRopesInHook[v]);
				normals[idxVert + v] = localToMeshCrtSecGlobal.MultiplyVector(
					NormsSectionProcRopesInHook[v]);
			}
			idxVert += NumVertsPerSectionRIH;
		}
	}
	#endregion
}

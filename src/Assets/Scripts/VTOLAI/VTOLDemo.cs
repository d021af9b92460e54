/*
 * Each of the three relative properties sets a target that Update moves the matching pose toward
 * at a fixed rate per second. Wing axles rotate about local X, positive and negative blades slide
 * along local X in opposite directions, and the blades' parents rotate about local X. Setting the
 * wing value starts a looping sound that stops on a frame where the wing angle equals its target.
 * An optional prefab named ProxyCollidersName is loaded from Resources, refreshed every frame and
 * destroyed with this component.
 */
using UnityEngine;

// This class animates the wings and the propeller blades and plays a sound while the wings change angle for the VTOL aircraft demo

public class VTOLDemo : MonoBehaviour {

	[Space(5f)]
	public Transform[] WingAxles;
	public float WingsLimitAngle;
	public float WingsAngSpeed;
	public AudioClip WingsAudioClip;
	public float WingsAudioVolume;
	public float WingsAudioPitch;

	[Space(5f)]
	public Transform[] BladesPositive;
	public Transform[] BladesNegative;

	public float BladesMaxExtension;
	public float BladesExtSpeed;
	public float BladesAngMin;
	public float BladesAngMax = 90f;
	public float BladesAngSpeed = 70f;

	[Space(5f)]
	public string ProxyCollidersName;

	private float crtWingsAng = 0f;
	private float crtWingsAngTarget = 0f;
	private float wingsLimitAngleInv;

	private AudioSource wingsAudioSrc;

	private float crtBladesExt = 0f;
	private float crtBladesExtTarget = 0f;
	private float bladesMaxExtensionInv;

	private float crtBladesAng = 0f;
	private float crtBladesAngTarget = 0f;

	private ProxyColliders proxyColliders = null;


	/// <summary>
	/// Reports the wing angle as a fraction of WingsLimitAngle with the sign dropped, so a target
	/// set with -0.5 reads back as 0.5; it is 0 when the limit is near zero.
	/// </summary>
	public float CrtWingsAngRelative {
		get {
			return Mathf.Abs(crtWingsAng * wingsLimitAngleInv);
		}
		set {
			// The sound starts on every set, even one equal to the current angle; Update then
			// stops it on the next frame.
			PlayWingsAudio();
			crtWingsAngTarget = WingsLimitAngle * value;
		}
	}

	public float CrtBladesExtRelative {
		get {
			// Reads 0 whenever BladesMaxExtension is not positive.
			return crtBladesExt * bladesMaxExtensionInv;
		}
		set {
			crtBladesExtTarget = BladesMaxExtension * value;
		}
	}

	public float CrtBladesAngRelative {
		get {
			// InverseLerp and Lerp both clamp, so values outside 0–1 act as the nearest end and
			// readings stay within 0–1.
			return Mathf.InverseLerp(BladesAngMin, BladesAngMax, crtBladesAng);
		}
		set {
			crtBladesAngTarget = Mathf.Lerp(BladesAngMin, BladesAngMax, value);
		}
	}


	private void Start() {
		wingsLimitAngleInv = Mathf.Abs(WingsLimitAngle) > 0.000001f ? 1f / WingsLimitAngle : 0f;

		bladesMaxExtensionInv = BladesMaxExtension > 0.000001f ? 1f / BladesMaxExtension : 0f;

		// Seeds the blade angle from the current pose, so BladesPositive needs at least one
		// element with a parent. localEulerAngles reports 0–360, so BladesAngMin and BladesAngMax
		// share that range.
		crtBladesAng = crtBladesAngTarget = BladesPositive[0].parent.localEulerAngles.x;

		if (!string.IsNullOrEmpty(ProxyCollidersName)) {
			GameObject obj = (GameObject)Instantiate(Resources.Load(ProxyCollidersName));
			proxyColliders = obj.GetComponent<ProxyColliders>();
			proxyColliders.Init(this.transform, ProxyCollidersName);
		}
	}

	private void OnDestroy() {
		StopWingsAudio();

		if (proxyColliders != null) {
			Destroy(proxyColliders.gameObject);
			proxyColliders = null;
		}
	}

	private void Update() {
		float dt = Time.deltaTime;

		if (crtWingsAng != crtWingsAngTarget) {
			// Wings use MoveTowardsAngle, which takes the shorter way round, while the blades
			// below move linearly; the snap sets the exact target so the inequality test ends the
			// motion.
			if (Mathf.Abs(crtWingsAng - crtWingsAngTarget) > WingsAngSpeed * dt) {
				crtWingsAng = Mathf.MoveTowardsAngle(crtWingsAng, crtWingsAngTarget, WingsAngSpeed * dt);
			} else {
				crtWingsAng = crtWingsAngTarget;
			}

			// rotate wings
			for (int i = 0; i < WingAxles.Length; ++i) {
				WingAxles[i].localEulerAngles = new Vector3(crtWingsAng, 0f, 0f);
			}

		} else {
			// Runs on every idle frame; StopWingsAudio does nothing when no source exists.
			StopWingsAudio();
		}

		if (crtBladesExt != crtBladesExtTarget) {
			if (Mathf.Abs(crtBladesExt - crtBladesExtTarget) > BladesExtSpeed * dt) {
				crtBladesExt = Mathf.MoveTowards(crtBladesExt, crtBladesExtTarget, BladesExtSpeed * dt);
			} else {
				crtBladesExt = crtBladesExtTarget;
			}

			// extend
			for (int i = 0; i < BladesPositive.Length; ++i) {
				// Positive blades go to +extension and negative ones to -extension, so both sets
				// open symmetrically.
				Useful.ChangeTransformLocalPos(BladesPositive[i], Useful.ElemName.X, crtBladesExt);
			}

			// reverse extension
			for (int i = 0; i < BladesNegative.Length; ++i) {
				Useful.ChangeTransformLocalPos(BladesNegative[i], Useful.ElemName.X, -crtBladesExt);
			}
		}

		if (crtBladesAng != crtBladesAngTarget) {
			if (Mathf.Abs(crtBladesAng - crtBladesAngTarget) > BladesAngSpeed * dt) {
				crtBladesAng = Mathf.MoveTowards(crtBladesAng, crtBladesAngTarget, BladesAngSpeed * dt);
			} else {
				crtBladesAng = crtBladesAngTarget;
			}

			// rotate
			for (int i = 0; i < BladesPositive.Length; ++i) {
				BladesPositive[i].parent.localEulerAngles = new Vector3(crtBladesAng, 0f, 0f);
			}

			for (int i = 0; i < BladesNegative.Length; ++i) {
				BladesNegative[i].parent.localEulerAngles = new Vector3(crtBladesAng, 0f, 0f);
			}
		}

		// Unity's bool check is false for a destroyed component as well as for null.
		if (proxyColliders) {
			proxyColliders.Refresh(dt);
		}
	}

	private void PlayWingsAudio() {
		// Only one looping source exists at a time; repeated sets while moving reuse it.
		if (WingsAudioClip == null || wingsAudioSrc != null) {
			return;
		}

		wingsAudioSrc = Useful.AddSoundEffect(this.gameObject,
			WingsAudioClip, true, WingsAudioVolume, WingsAudioPitch, false);

		wingsAudioSrc.Play();
	}

	private void StopWingsAudio() {
		if (wingsAudioSrc != null) {
			wingsAudioSrc.Stop();
			Useful.RemoveSoundSource(wingsAudioSrc);
			wingsAudioSrc = null;
		}
	}

}

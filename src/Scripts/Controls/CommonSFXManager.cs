using System;
using System.Linq;
using UnityEngine;
using UnityEd = UnityEngine;
using UnityEngine.Audio;

public class CommonSFXManager : UnityEngine.MonoBehaviour {

	#region nested types
	/// <summary>
	/// Represents a sound effect played once through Useful.PlayOneSoundEffect(),
	/// after setting optional volume and pitch values.
	/// </summary>
	[Serializable]
	public sealed class SFX {
		public AudioClip Clip;
		public float Volume = 1f;
		public float Pitch = 1f;
		public float MinDist = 20f;
		public float MaxDist = 200f;
	}
	#endregion nested types

	/// <summary>
	/// First, list all possible clips available to play one shot of, or optionally override volume and/or pitch.
	/// </summary>
	public SFX[] SoundEffects;

	[Space(8)]
	/// <summary>
	/// Attach the AudioMixer containing a Master group used to attenuate sounds clips from inside.
	/// </summary>
	public AudioMixer InsideAttenuationMixer;

	public float InsideLowPassFreq = 1000f;


	/// <summary>
	/// Contains a pointer to the AudioMixerGroup used to compute audio attenuation of the regular,
	/// non-muted sounds, mixed with lowpass filter and reverberation.
	/// </summary>
	private AudioMixerGroup insideMixerGroup;

	/// <summary>
	/// Caches the last lerp weight between regular and inside frequencies values.
	/// </summary>
	private float crtLerpInsideFreq;

	/// <summary>
	/// Caches the target lerp weight processed in RefreshInsideAttenuation().
	/// </summary>
	private float nextLerpInsideFreq=-1;
	/// <summary>
	/// Caches the next change factor per second.
	/// </summary>
	private float nextChangePerSecond=-1;

	private const float RegularFreq = 22000f;

	#region properties

	/// <summary>
	/// Gets the audio mixer group used to calc attenuation for sounds from inside.
	/// </summary>
	public AudioMixerGroup InsideMixerGroup {
		get {
			if (insideMixerGroup == null)
				insideMixerGroup = InsideAttenuationMixer.FindMatchingGroups("Master")[0];
			return insideMixerGroup;
		}
	}
	#endregion properties

	void Awake() {
		Useful.UseSFXManager = this;
	}

	public void PlaySoundEffect (string sfxParams, UnityEd.GameObject parentObj=null, UnityEd.Vector3 localPos=default(UnityEd.Vector3)) {
		var tokens = sfxParams.Split(Useful.SeparatorChars, System.StringSplitOptions.RemoveEmptyEntries);
		SFX sfxCrt = null;
		float vol = -1f, pit=-1f, dist=0f;
		for (int i=0; i<tokens.Length; ++i) {
			var tok = tokens[i];
			if (i == 0) {
				sfxCrt = System.Array.Find(SoundEffects, (sfx) => sfx.Clip.name == tok);
			} else {
				float value = Useful.TryParseFloat(tok);
				if (i == 1)
					vol = value;
				else if (i == 2)
					pit = value;
				// accepts a 3rd optional parameter: 3d distance of the sound effect
				else if (i == 3)
					dist = value;
			}
		}
		if (sfxCrt != null) {
			if (vol < 0f)
				vol = sfxCrt.Volume;
			if (pit < 0f)
				pit = sfxCrt.Pitch;
			if (!parentObj)
				parentObj = gameObject;

			Useful.PlayOneSoundEffect(sfxCrt.Clip, parentObj,localPos, vol, pit, -99, 0, sfxCrt.MinDist, sfxCrt.MaxDist, dist);
		}
	}

	/// <summary>
	/// Triggers the attenuation process to change between inside/outside.
	/// </summary>
	/// <param name="lerpInside">Lerp weight between full regular and full attenuated.
	/// A request is accepted only if it is greater than the pending one.</param>
	public void TrySetInsideAttenuation(float lerpInside, float changePerSecond=0) {
		// don't start over until finish current lerp
		if (nextLerpInsideFreq < lerpInside) {
			nextLerpInsideFreq = lerpInside;
			if (nextChangePerSecond != 0)
				nextChangePerSecond = changePerSecond;
		}
	}
	/// <summary>
	/// Triggers the fast attenuation process to change between inside/outside.
	/// </summary>
	public void TrySetInsideAttenuation(bool isInside) {
		nextLerpInsideFreq = isInside? 1: 0;
		nextChangePerSecond = 0;
	}
	public void RefreshInsideAttenuation() {
		if (nextLerpInsideFreq >= 0f && crtLerpInsideFreq != nextLerpInsideFreq) {
			if (nextChangePerSecond > 0f) {
				float deltaLerp = nextChangePerSecond * Useful.RealDT;
				float totalDiff = nextLerpInsideFreq - crtLerpInsideFreq;
				float signum = Mathf.Sign(totalDiff);
				// check if we must finalize
				if (signum * totalDiff > deltaLerp) {
					crtLerpInsideFreq += signum * deltaLerp;
				} else {
					// we reached our lerp target, now allow processing next events
					crtLerpInsideFreq = nextLerpInsideFreq;
					nextChangePerSecond = nextLerpInsideFreq = -1;
				} 
			} else {
				// we reached our lerp target, now allow processing next events
				crtLerpInsideFreq = nextLerpInsideFreq; 
				nextChangePerSecond = nextLerpInsideFreq = -1;
			}
			float freq = Mathf.Lerp(RegularFreq, InsideLowPassFreq, crtLerpInsideFreq);
			InsideAttenuationMixer.SetFloat("LowPassFreq", freq);
		} else
			// nothing to process
			nextChangePerSecond = nextLerpInsideFreq = -1;
	} 
} // CommonSFXManager

// Stand-in for the engine's audio (AudioSource, AudioClip, AudioListener, AudioSettings, AudioMixer): output only; a source "plays" for its clip's length.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
	public partial class AudioMixerGroup : Object { }

	public partial class AudioMixer : Object
	{
		readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup> { new AudioMixerGroup { name = "Master" } };
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

		public AudioMixerGroup[] FindMatchingGroups(string subPath) { return groups.FindAll(g => g.name.Contains(subPath)).ToArray(); }
		public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return parameters.TryGetValue(name, out value); }
	}
}

namespace UnityEngine
{
	public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

	public partial class AudioClip : Object
	{
		public float length { get; private set; }
		public static AudioClip Make(string name, float length) { return new AudioClip { name = name, length = length }; }
	}

	public static partial class AudioSettings
	{
		/// <summary>
		/// Follows unscaledTime here, not the audio output clock as in Unity.
		/// </summary>
		public static double dspTime { get { return Time.unscaledTime; } }
	}

	public partial class AudioListener : Behaviour
	{
		public AudioVelocityUpdateMode velocityUpdateMode;
	}

	public partial class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop, playOnAwake = true;
		public float volume = 1f, pitch = 1f, spatialBlend, dopplerLevel = 1f, minDistance = 1f, maxDistance = 500f, panStereo;
		public int priority = 128;
		public AudioVelocityUpdateMode velocityUpdateMode;
		public AudioMixerGroup outputAudioMixerGroup;
		bool playing;
		float delay, remaining;

		public bool isPlaying { get { return playing; } }

		public void PlayDelayed(float delay)
		{
			playing = clip != null;
			this.delay = delay;
			remaining = clip != null ? clip.length : 0f;
		}
		public void Play() { PlayDelayed(0f); }
		public void PlayScheduled(double time) { PlayDelayed((float)(time - AudioSettings.dspTime)); }
		public void Stop() { playing = false; }

		internal override void EngineOnEnable() { if (playOnAwake && clip != null) Play(); }
		internal override void EngineOnDisable() { playing = false; }

		internal override void EngineUpdate()
		{
			if (!playing) return;
			float dt = Time.deltaTime;
			if (delay > 0f) { delay -= dt; return; }
			// Playback length ignores pitch here; in Unity a higher pitch ends a clip sooner.
			if (!loop && (remaining -= dt) <= 0f) playing = false;
		}
	}
}

// Stand-in for UnityEngine.ParticleSystem (legacy API): output only, keeps a particle list that ages with time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace { Local, World }

	public partial class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position, velocity;
			public float size, lifetime, startLifetime;
			public Color32 color;
		}

		List<Particle> particles = new List<Particle>();
		bool playing;
		float playTime;
		public float duration = 5f, startSpeed = 5f, startSize = 1f, startLifetime = 5f;
		public Color startColor = Color.white;
		public int maxParticles = 1000;
		public ParticleSystemSimulationSpace simulationSpace;

		public int particleCount { get { return particles.Count; } }
		public bool isPlaying { get { return playing; } }

		/// <summary>
		/// Starts the timer only: nothing is emitted unless Emit is called, unlike Unity, which
		/// spawns particles by its emission settings.
		/// </summary>
		public void Play(bool withChildren = true) { playing = true; playTime = 0f; }
		public void Stop(bool withChildren = true) { playing = false; }
		public void Clear(bool withChildren = true) { particles.Clear(); }

		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
		{
			if (particles.Count < maxParticles)
				particles.Add(new Particle { position = position, velocity = velocity, size = size, lifetime = lifetime, startLifetime = lifetime, color = color });
		}

		public int GetParticles(Particle[] dest)
		{
			int n = Math.Min(dest.Length, particles.Count);
			particles.CopyTo(0, dest, 0, n);
			return n;
		}

		public void SetParticles(Particle[] src, int size)
		{
			particles.Clear();
			for (int i = 0; i < size && i < src.Length && i < maxParticles; i++) particles.Add(src[i]);
		}

		internal override void EngineUpdate()
		{
			float dt = Time.deltaTime;
			for (int i = particles.Count - 1; i >= 0; i--)
			{
				var p = particles[i];
				p.lifetime -= dt;
				p.position += p.velocity * dt;
				if (p.lifetime <= 0f) particles.RemoveAt(i); else particles[i] = p;
			}
			if (playing && (playTime += dt) >= duration) playing = false;
		}
	}
}

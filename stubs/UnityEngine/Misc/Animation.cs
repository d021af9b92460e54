// Stand-in for the engine's legacy Animation (Animation, AnimationState, AnimationClip, AnimationEvent): clips advance with time and fire their events by message.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class AnimationEvent
	{
		public float time, floatParameter;
		public int intParameter;
		public string functionName = "", stringParameter = "";
	}

	public partial class AnimationClip : Object
	{
		public float length;
		internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
		public void AddEvent(AnimationEvent evt) { events.Add(evt); events.Sort((a, b) => a.time.CompareTo(b.time)); }
	}

	// A handle on one state of its Animation (the state's values live in the Animation, so a cloned Animation has its own).
	public partial class AnimationState
	{
		readonly Animation owner;
		readonly int index;
		internal AnimationState(Animation owner, int index) { this.owner = owner; this.index = index; }
		ref Animation.StateData D { get { return ref owner.Data(index); } }

		public string name { get { return D.name; } }
		public AnimationClip clip { get { return D.clip; } }
		public float length { get { return D.clip.length; } }
		public bool enabled { get { return D.enabled; } set { D.enabled = value; } }
		public float speed { get { return D.speed; } set { D.speed = value; } }
		public float time { get { return D.time; } set { D.time = value; } }
		public int layer { get { return D.layer; } set { D.layer = value; } }
		public float normalizedTime { get { return length > 0f ? D.time / length : 0f; } set { D.time = value * length; } }
	}

	public partial class Animation : Behaviour
	{
		internal struct StateData
		{
			public string name;
			public AnimationClip clip;
			public bool enabled, started;
			public float speed, time;
			public int layer;
		}

		public AnimationClip clip;
		List<StateData> states = new List<StateData>();

		internal ref StateData Data(int i) { return ref System.Runtime.InteropServices.CollectionsMarshal.AsSpan(states)[i]; }

		int Find(string name) { return states.FindIndex(s => s.name == name); }

		public void AddClip(AnimationClip clip, string newName)
		{
			int i = Find(newName);
			var d = new StateData { name = newName, clip = clip, speed = 1f };
			if (i < 0) states.Add(d); else states[i] = d;
		}

		public AnimationState this[string name]
		{
			get { int i = Find(name); return i < 0 ? null : new AnimationState(this, i); }
		}

		public bool Play(string animation)
		{
			int i = Find(animation);
			if (i < 0) return false;
			var span = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(states);
			for (int k = 0; k < span.Length; k++)
				if (k != i && span[k].layer == span[i].layer && span[k].enabled) { span[k].enabled = false; span[k].time = 0f; }
			if (!span[i].enabled) span[i].started = true;
			span[i].enabled = true;
			return true;
		}

		public void Stop(string name)
		{
			int i = Find(name);
			if (i < 0) return;
			ref StateData d = ref Data(i);
			d.enabled = false;
			d.time = 0f;
		}

		public bool IsPlaying(string name)
		{
			int i = Find(name);
			return i >= 0 && states[i].enabled;
		}

		internal override void EngineUpdate()
		{
			for (int i = 0; i < states.Count; i++)
			{
				if (!states[i].enabled) continue;
				ref StateData d = ref Data(i);
				float len = d.clip.length, t0 = d.time, t1 = t0 + Time.deltaTime * d.speed;
				bool first = d.started, end = d.speed > 0f && t1 >= len || d.speed < 0f && t1 <= 0f;
				d.started = false;
				t1 = Mathf.Clamp(t1, 0f, len);
				d.time = t1;
				var evts = new List<AnimationEvent>();
				foreach (var e in d.clip.events)
					if (d.speed >= 0f ? (e.time > t0 || first && e.time == t0) && e.time <= t1 : e.time < t0 && e.time >= t1)
						evts.Add(e);
				if (d.speed < 0f) evts.Reverse();
				// Every clip stops and rewinds at its end, as in Unity's Once wrap mode; this stub
				// has no looping wrap modes.
				if (end) { d.enabled = false; d.time = 0f; }
				// Events with no receiver are dropped silently; Unity logs an error for them.
				foreach (var e in evts) gameObject.SendMessage(e.functionName, Argument(e), SendMessageOptions.DontRequireReceiver);
			}
		}

		// The engine passes the event's parameter that matches the receiving method's signature.
		object Argument(AnimationEvent e)
		{
			foreach (var c in GetComponents<Component>())
				for (var t = c.GetType(); t != null; t = t.BaseType)
					foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != e.functionName) continue;
						var ps = m.GetParameters();
						if (ps.Length == 0) return null;
						var pt = ps[0].ParameterType;
						// Any other parameter type gets the float; Unity also passes
						// objectReferenceParameter to an Object parameter, which this stub lacks.
						return pt == typeof(int) ? e.intParameter : pt == typeof(string) ? e.stringParameter : pt == typeof(AnimationEvent) ? e : (object)e.floatParameter;
					}
			return null;
		}
	}
}

// Stand-in for the HOTween tween library (not here): one tween animating named members of a target by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
	/// <summary>
	/// HOTween's Tweener also has public controls of its own, such as Play, Pause, Kill and
	/// Complete, and state such as isComplete and isPaused. This stub offers only Restart and
	/// Rewind, and its Complete is reached only through HOTween.Complete.
	/// </summary>
	public class Tweener
	{
		public bool autoKillOnComplete;

		// Time into the current loop (mirrored while a yoyo plays back), one loop's length, loops done.
		public float elapsed { get; private set; }
		public float duration { get; private set; }
		public int completedLoops { get; private set; }

		internal readonly object target;
		internal bool killed;
		internal bool finished;

		readonly TweenParms parms;
		readonly bool isFrom;
		readonly List<Member> members = new List<Member>();
		bool valuesKnown;
		bool started;
		bool paused;
		float delayLeft;
		float fullElapsed;

		internal Tweener(object target, float duration, TweenParms parms, bool isFrom)
		{
			this.target = target;
			this.duration = duration;
			this.parms = parms;
			this.isFrom = isFrom;
			autoKillOnComplete = parms.autoKill;
			delayLeft = parms.delay;
			if (target == null) return;
			foreach (TweenParms.PropSpec spec in parms.props)
			{
				Member m = Member.Find(target, spec);
				if (m != null) members.Add(m);
			}
			if (isFrom && !TargetGone)
			{
				// From: jump to the given value now and animate back to the current one.
				foreach (Member m in members)
				{
					m.to = m.Get(target);
					m.from = m.relative ? Values.Add(m.to, m.given) : m.given;
					m.Set(target, m.from);
				}
				valuesKnown = true;
			}
		}

		internal bool TargetGone
		{
			get { return target is UnityEngine.Object o && o == null; }
		}

		internal bool Playing { get { return !killed && !finished && !paused; } }

		internal bool Infinite { get { return parms.loops < 0; } }

		/// <summary>
		/// Only TimeScaleIndependentUpdate is told apart. Every other update type, FixedUpdate and
		/// LateUpdate included, is stepped in the one per-frame hook with scaled time, unlike
		/// HOTween, which runs each in its own loop.
		/// </summary>
		internal bool TimeScaleIndependent
		{
			get { return parms.updateType == Holoville.HOTween.UpdateType.TimeScaleIndependentUpdate; }
		}

		// Back to the start values, waiting for the delay again, and plays.
		public void Restart()
		{
			Rewind();
			paused = false;
		}

		// Back to the start values, and paused.
		public void Rewind()
		{
			if (killed) return;
			paused = true;
			finished = false;
			started = false;
			delayLeft = parms.delay;
			fullElapsed = 0f;
			elapsed = 0f;
			completedLoops = 0;
			if (valuesKnown && !TargetGone)
			{
				foreach (Member m in members) m.Set(target, m.from);
			}
		}

		internal void Step(float dt)
		{
			if (paused || finished) return;
			if (delayLeft > 0f)
			{
				delayLeft -= dt;
				if (delayLeft > 0f) return;
				dt = -delayLeft;
				delayLeft = 0f;
			}
			if (!started) Begin();
			if (killed || finished || paused) return;
			fullElapsed += dt;

			int loops = parms.loops == 0 ? 1 : parms.loops;
			if (duration <= 0f || (loops > 0 && fullElapsed >= duration * loops))
			{
				Finish(loops);
				return;
			}
			int loop = (int)(fullElapsed / duration);
			completedLoops = loop;
			float t = fullElapsed - loop * duration;
			bool backwards = parms.loopType == LoopType.Yoyo && loop % 2 == 1;
			Apply(backwards ? duration - t : t);
			FireUpdate();
		}

		// Jumps to the end and fires OnComplete (HOTween.Complete); an endless tween is left running.
		internal void Complete()
		{
			if (Infinite || finished || killed) return;
			if (!started) Begin();
			if (killed || finished) return;
			Finish(parms.loops == 0 ? 1 : parms.loops);
		}

		void Begin()
		{
			started = true;
			if (!valuesKnown)
			{
				foreach (Member m in members)
				{
					m.from = m.Get(target);
					m.to = m.relative ? Values.Add(m.from, m.given) : m.given;
				}
				valuesKnown = true;
			}
			if (parms.onStart != null) parms.onStart();
		}

		void Finish(int loops)
		{
			completedLoops = loops;
			bool endsBack = parms.loopType == LoopType.Yoyo && loops % 2 == 0;
			Apply(endsBack ? 0f : duration);
			FireUpdate();
			finished = true;
			if (autoKillOnComplete) HOTween.Remove(this);
			if (parms.onComplete != null) parms.onComplete();
			else if (parms.onCompleteWParms != null) parms.onCompleteWParms(new TweenEvent(this, parms.onCompleteParms));
		}

		void Apply(float time)
		{
			elapsed = time;
			float eased = duration <= 0f ? 1f : Easing.Apply(parms.ease, time / duration);
			foreach (Member m in members) m.Set(target, Values.Lerp(m.from, m.to, eased));
		}

		void FireUpdate()
		{
			if (parms.onUpdate != null) parms.onUpdate();
			else if (parms.onUpdateWParms != null) parms.onUpdateWParms(new TweenEvent(this, parms.onUpdateParms));
		}

		// A field or property of the target, of a type that can be tweened.
		sealed class Member
		{
			public object given;
			public bool relative;
			public object from;
			public object to;
			FieldInfo field;
			PropertyInfo property;

			public object Get(object target)
			{
				return field != null ? field.GetValue(target) : property.GetValue(target, null);
			}

			public void Set(object target, object value)
			{
				if (field != null) field.SetValue(target, value);
				else property.SetValue(target, value, null);
			}

			public static Member Find(object target, TweenParms.PropSpec spec)
			{
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				for (Type type = target.GetType(); type != null; type = type.BaseType)
				{
					Member m = new Member { relative = spec.relative };
					PropertyInfo p = type.GetProperty(spec.name, flags);
					if (p != null && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0) m.property = p;
					else
					{
						FieldInfo f = type.GetField(spec.name, flags);
						if (f == null) continue;
						m.field = f;
					}
					Type valueType = m.field != null ? m.field.FieldType : m.property.PropertyType;
					m.given = Values.Convert(spec.value, valueType);
					if (m.given == null) break;
					return m;
				}
				Debug.LogWarning("HOTween: " + target.GetType().Name + " has no member \"" + spec.name + "\" that can be tweened to " + spec.value);
				return null;
			}
		}
	}

	// Arithmetic on the boxed member values.
	internal static class Values
	{
		// The value as the member's type, or null if that type cannot be tweened to it.
		public static object Convert(object value, Type type)
		{
			// Only float, int, the three vector types, Color and Quaternion can be tweened here.
			// HOTween also tweens members such as Rect and string ones; this stub rejects them, so
			// Find warns and skips them.
			if (value == null) return null;
			if (type == typeof(float) || type == typeof(int))
			{
				if (!(value is IConvertible) || value is string || value is bool) return null;
				return System.Convert.ChangeType(value, type);
			}
			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4)
				|| type == typeof(Color) || type == typeof(Quaternion))
			{
				return value.GetType() == type ? value : null;
			}
			return null;
		}

		public static object Add(object a, object b)
		{
			switch (a)
			{
				case float f: return f + (float)b;
				case int i: return i + (int)b;
				case Vector2 v: { Vector2 w = (Vector2)b; return new Vector2(v.x + w.x, v.y + w.y); }
				case Vector3 v: { Vector3 w = (Vector3)b; return new Vector3(v.x + w.x, v.y + w.y, v.z + w.z); }
				case Vector4 v: { Vector4 w = (Vector4)b; return new Vector4(v.x + w.x, v.y + w.y, v.z + w.z, v.w + w.w); }
				case Color c: { Color d = (Color)b; return new Color(c.r + d.r, c.g + d.g, c.b + d.b, c.a + d.a); }
				case Quaternion q:
				{
					// Relative rotation: the given one applied after the current one.
					Quaternion r = (Quaternion)b;
					return new Quaternion(
						q.w * r.x + q.x * r.w + q.y * r.z - q.z * r.y,
						q.w * r.y + q.y * r.w + q.z * r.x - q.x * r.z,
						q.w * r.z + q.z * r.w + q.x * r.y - q.y * r.x,
						q.w * r.w - q.x * r.x - q.y * r.y - q.z * r.z);
				}
				default: return b;
			}
		}

		// Unclamped, so that Back and Elastic eases overshoot.
		public static object Lerp(object a, object b, float t)
		{
			switch (a)
			{
				case float f: return f + ((float)b - f) * t;
				case int i: return (int)Math.Round(i + ((int)b - i) * (double)t);
				case Vector2 v: { Vector2 w = (Vector2)b; return new Vector2(L(v.x, w.x, t), L(v.y, w.y, t)); }
				case Vector3 v: { Vector3 w = (Vector3)b; return new Vector3(L(v.x, w.x, t), L(v.y, w.y, t), L(v.z, w.z, t)); }
				case Vector4 v: { Vector4 w = (Vector4)b; return new Vector4(L(v.x, w.x, t), L(v.y, w.y, t), L(v.z, w.z, t), L(v.w, w.w, t)); }
				case Color c: { Color d = (Color)b; return new Color(L(c.r, d.r, t), L(c.g, d.g, t), L(c.b, d.b, t), L(c.a, d.a, t)); }
				case Quaternion q: return Slerp(q, (Quaternion)b, t);
				default: return t >= 1f ? b : a;
			}
		}

		static float L(float a, float b, float t) { return a + (b - a) * t; }

		static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			double dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			if (dot < 0)
			{
				dot = -dot;
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			double wa, wb;
			if (dot > 0.9995)
			{
				wa = 1 - t;
				wb = t;
			}
			else
			{
				double angle = Math.Acos(dot), sin = Math.Sin(angle);
				wa = Math.Sin((1 - t) * angle) / sin;
				wb = Math.Sin(t * angle) / sin;
			}
			double x = wa * a.x + wb * b.x, y = wa * a.y + wb * b.y, z = wa * a.z + wb * b.z, w = wa * a.w + wb * b.w;
			double n = Math.Sqrt(x * x + y * y + z * z + w * w);
			if (n <= 0) return b;
			return new Quaternion((float)(x / n), (float)(y / n), (float)(z / n), (float)(w / n));
		}
	}
}

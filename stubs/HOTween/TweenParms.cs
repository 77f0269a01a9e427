// Stand-in for the HOTween tween library (not here): the fluent settings a tween is built from.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
	/// <summary>
	/// Only the settings the game uses are here. HOTween's TweenParms also has others, such as Id,
	/// Pause, SpeedScale and OnStepComplete, which this stub lacks.
	/// </summary>
	public class TweenParms
	{
		internal struct PropSpec
		{
			public string name;
			public object value;
			public bool relative;
		}

		internal readonly List<PropSpec> props = new List<PropSpec>();
		internal EaseType ease = EaseType.EaseOutQuad;
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal Holoville.HOTween.UpdateType updateType = Holoville.HOTween.UpdateType.Update;
		internal bool autoKill = true;
		internal TweenDelegate.TweenCallback onStart;
		internal TweenDelegate.TweenCallback onUpdate;
		internal TweenDelegate.TweenCallbackWParms onUpdateWParms;
		internal object[] onUpdateParms;
		internal TweenDelegate.TweenCallback onComplete;
		internal TweenDelegate.TweenCallbackWParms onCompleteWParms;
		internal object[] onCompleteParms;

		public TweenParms Prop(string name, object endValue)
		{
			return Prop(name, endValue, false);
		}

		public TweenParms Prop(string name, object endValue, bool relative)
		{
			props.Add(new PropSpec { name = name, value = endValue, relative = relative });
			return this;
		}

		public TweenParms Ease(EaseType ease) { this.ease = ease; return this; }

		public TweenParms Delay(float seconds) { delay = seconds; return this; }

		// count -1 repeats forever.
		public TweenParms Loops(int count, LoopType loopType)
		{
			loops = count;
			this.loopType = loopType;
			return this;
		}

		public TweenParms UpdateType(UpdateType type) { updateType = type; return this; }

		public TweenParms AutoKill(bool active) { autoKill = active; return this; }

		public TweenParms OnStart(TweenDelegate.TweenCallback callback) { onStart = callback; return this; }

		// Preferred when both forms fit, as for a parameterless `delegate { ... }`.
		[OverloadResolutionPriority(1)]
		public TweenParms OnUpdate(TweenDelegate.TweenCallback callback)
		{
			onUpdate = callback;
			onUpdateWParms = null;
			return this;
		}

		public TweenParms OnUpdate(TweenDelegate.TweenCallbackWParms callback, params object[] callbackParms)
		{
			onUpdate = null;
			onUpdateWParms = callback;
			onUpdateParms = callbackParms;
			return this;
		}

		// Preferred when both forms fit, as for a parameterless `delegate { ... }`.
		[OverloadResolutionPriority(1)]
		public TweenParms OnComplete(TweenDelegate.TweenCallback callback)
		{
			onComplete = callback;
			onCompleteWParms = null;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms callback, params object[] callbackParms)
		{
			onComplete = null;
			onCompleteWParms = callback;
			onCompleteParms = callbackParms;
			return this;
		}
	}
}

// The engine stand-in's own loop (not an engine API): it runs the scripts' life cycle frame by frame,
// resumes coroutines, fires Invoke calls, destroys objects and loads scenes. Tests and the host drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static partial class EngineLoop
	{
		private enum Phase
		{
			Fixed,
			Update,
			EndOfFrame
		}

		private class InvokeEntry
		{
			public MonoBehaviour owner;
			public string methodName;
			public float time;
			public bool cancelled;
		}

		private class TimedDestroy
		{
			public Object target;
			public float time;
		}

		private static readonly List<GameObject> objects = new List<GameObject>();
		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		private static readonly List<Object> destroyQueue = new List<Object>();
		private static readonly List<TimedDestroy> timedDestroys = new List<TimedDestroy>();
		private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		private static readonly List<KeyValuePair<int, Action>> nextFrame = new List<KeyValuePair<int, Action>>();
		private static string pendingScene;
		private static AsyncOperation pendingOperation;
		private static float fixedAccumulator;

		// Hooks that other parts of the stand-in fill in, where they are there.
		static partial void PhysicsStep(float deltaTime);
		static partial void ResetDevice();

		public static void RegisterScene(string name, Action build)
		{
			scenes[name] = build;
		}

		// Advances Time by deltaTime seconds of real time and runs one frame.
		public static void Step(float deltaTime)
		{
			Time.BeginFrame(deltaTime);
			RunStarts();
			fixedAccumulator += Time.deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && Time.fixedDeltaTime > 0f)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.inFixedStep = true;
				CallAll("FixedUpdate");
				PhysicsStep(Time.fixedDeltaTime);
				ResumeCoroutines(Phase.Fixed);
				Time.inFixedStep = false;
			}
			CallAll("Update");
			RunNextFrame();
			RunInvokes();
			ResumeCoroutines(Phase.Update);
			Holoville.HOTween.HOTween.EngineStep(Time.deltaTime, Time.unscaledDeltaTime);
			CallAll("LateUpdate");
			// OnGUI runs once a frame here, in a single pass that stands for the repaint event.
			// Unity, by contrast, calls OnGUI several times a frame, at least once for layout and
			// once for repaint, and again for each input event.
			CallAll("OnGUI");
			GUI.EndPass();
			ResumeCoroutines(Phase.EndOfFrame);
			RunDestroys();
			RunSceneLoad();
		}

		// Forgets every object, coroutine, tween and scene change, and starts Time again.
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
			{
				MarkDestroyed(go);
			}
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			timedDestroys.Clear();
			scenes.Clear();
			nextFrame.Clear();
			pendingScene = null;
			pendingOperation = null;
			fixedAccumulator = 0f;
			Time.ResetClock();
			Application.ResetState();
			Resources.ClearCache();
			PlayerPrefs.Reload();
			Holoville.HOTween.HOTween.EngineReset();
			ResetDevice();
		}

		private static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components)
			{
				c.destroyed = true;
			}
		}

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		// Puts the objects that Instantiate built into the scene and wakes their scripts.
		internal static void Adopt(List<GameObject> created)
		{
			foreach (GameObject go in created)
			{
				go.isAsset = false;
				objects.Add(go);
				foreach (Component c in go.components)
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null)
					{
						behaviours.Add(mb);
					}
				}
			}
			foreach (GameObject go in created)
			{
				if (go.activeInHierarchy)
				{
					foreach (Component c in go.components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && !mb.destroyed)
						{
							Wake(mb);
						}
					}
				}
			}
		}

		internal static IEnumerable<GameObject> ActiveObjects()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.destroyed && go.activeInHierarchy)
				{
					yield return go;
				}
			}
		}

		internal static IEnumerable<Component> ActiveComponents(Type type)
		{
			foreach (GameObject go in ActiveObjects())
			{
				foreach (Component c in go.components.ToArray())
				{
					if (!c.destroyed && type.IsInstanceOfType(c))
					{
						yield return c;
					}
				}
			}
		}

		// ---- life cycle ----

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || c.gameObject.isAsset)
			{
				return;
			}
			behaviours.Add(mb);
			if (c.gameObject.activeInHierarchy)
			{
				Wake(mb);
			}
		}

		// Awake once, then OnEnable if enabled.
		private static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Messages.Send(mb, "Awake");
			}
			if (mb.enabledFlag && !mb.onEnableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
			{
				mb.onEnableCalled = true;
				Messages.Send(mb, "OnEnable");
			}
		}

		private static void Disable(MonoBehaviour mb)
		{
			if (mb.onEnableCalled)
			{
				mb.onEnableCalled = false;
				Messages.Send(mb, "OnDisable");
			}
		}

		internal static void ActivationChanged(GameObject go, bool active)
		{
			if (go.isAsset || go.destroyed)
			{
				return;
			}
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed)
				{
					continue;
				}
				if (active)
				{
					Wake(mb);
				}
				else
				{
					Disable(mb);
					StopCoroutines(mb, co => true);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					ActivationChanged(child.gameObject, active);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.gameObject.isAsset || !mb.gameObject.activeInHierarchy || mb.destroyed)
			{
				return;
			}
			if (mb.enabledFlag)
			{
				Wake(mb);
			}
			else
			{
				Disable(mb);
			}
		}

		private static void RunStarts()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.started && mb.isActiveAndEnabled)
				{
					mb.started = true;
					IEnumerator routine = Messages.Send(mb, "Start") as IEnumerator;
					if (routine != null)
					{
						StartCoroutine(mb, routine, "Start");
					}
				}
			}
		}

		private static void CallAll(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.started && mb.isActiveAndEnabled)
				{
					Messages.Send(mb, message);
				}
			}
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object target, float delay)
		{
			if (delay > 0f)
			{
				timedDestroys.Add(new TimedDestroy { target = target, time = Time.time + delay });
			}
			else if (!destroyQueue.Contains(target))
			{
				destroyQueue.Add(target);
			}
		}

		private static void RunDestroys()
		{
			foreach (TimedDestroy t in timedDestroys.ToArray())
			{
				if (Time.time + 1e-5f >= t.time)
				{
					timedDestroys.Remove(t);
					destroyQueue.Add(t.target);
				}
			}
			Object[] due = destroyQueue.ToArray();
			destroyQueue.Clear();
			foreach (Object o in due)
			{
				DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object target)
		{
			if (target.destroyed)
			{
				return;
			}
			GameObject go = target as GameObject;
			if (go != null)
			{
				DestroyObject(go);
				return;
			}
			Component c = target as Component;
			if (c is Transform)
			{
				Debug.LogError("Destroying the Transform component is not allowed.");
				return;
			}
			if (c != null)
			{
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
				return;
			}
			target.destroyed = true;
		}

		private static void DestroyObject(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToArray())
			{
				DestroyObject(child.gameObject);
			}
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is Transform))
				{
					DestroyComponent(c);
				}
			}
			Transform parent = go.transform.parent;
			if (parent != null)
			{
				parent.children.Remove(go.transform);
			}
			go.transform.destroyed = true;
			go.destroyed = true;
			objects.Remove(go);
		}

		private static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Disable(mb);
				if (mb.awoken)
				{
					Messages.Send(mb, "OnDestroy");
				}
				StopCoroutines(mb, co => true);
				CancelInvokes(mb, null);
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				return null;
			}
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, methodName = methodName };
			c.stack.Push(routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.owner == (object)owner && match(c))
				{
					Finish(c);
				}
			}
		}

		private static void Finish(Coroutine c)
		{
			c.done = true;
			c.stack.Clear();
			coroutines.Remove(c);
		}

		// Runs the coroutine up to its next yield.
		private static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				if (c.stack.Count == 0)
				{
					Finish(c);
					return;
				}
				IEnumerator top = c.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.done)
				{
					return;
				}
				if (!moved)
				{
					c.stack.Pop();
					continue;
				}
				object current = top.Current;
				IEnumerator nested = current as IEnumerator;
				if (nested != null)
				{
					c.stack.Push(nested);
					continue;
				}
				c.waitingFor = current;
				c.yieldFrame = Time.frameCount;
				WaitForSeconds wait = current as WaitForSeconds;
				if (wait != null)
				{
					c.wakeTime = Time.time + wait.seconds;
				}
				return;
			}
		}

		private static bool IsReady(Coroutine c, Phase phase)
		{
			object w = c.waitingFor;
			if (w is WaitForEndOfFrame)
			{
				return phase == Phase.EndOfFrame;
			}
			if (w is WaitForFixedUpdate)
			{
				return phase == Phase.Fixed;
			}
			if (phase != Phase.Update)
			{
				return false;
			}
			if (w is Coroutine)
			{
				return ((Coroutine)w).done;
			}
			if (Time.frameCount <= c.yieldFrame)
			{
				return false;
			}
			if (w is WaitForSeconds)
			{
				return Time.time + 1e-5f >= c.wakeTime;
			}
			if (w != null)
			{
				PropertyInfo isDone = w.GetType().GetProperty("isDone");
				if (isDone != null && isDone.PropertyType == typeof(bool))
				{
					return (bool)isDone.GetValue(w, null);
				}
			}
			return true;
		}

		private static void ResumeCoroutines(Phase phase)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done)
				{
					continue;
				}
				if (c.owner.destroyed)
				{
					Finish(c);
					continue;
				}
				if (IsReady(c, phase))
				{
					Advance(c);
				}
			}
		}

		// ---- answers of outside services ----

		// Runs the action in the next frame, after the scripts' Update: how the stand-ins of outside
		// services (stores, SDKs) answer, as the real ones answer later, not within the call.
		internal static void NextFrame(Action action)
		{
			nextFrame.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
		}

		private static void RunNextFrame()
		{
			int frame = Time.frameCount;
			List<KeyValuePair<int, Action>> due = nextFrame.FindAll(p => p.Key < frame);
			nextFrame.RemoveAll(p => p.Key < frame);
			foreach (KeyValuePair<int, Action> p in due)
			{
				try
				{
					p.Value();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay)
		{
			invokes.Add(new InvokeEntry { owner = owner, methodName = methodName, time = Time.time + delay });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string methodName)
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (e.owner == (object)owner && (methodName == null || e.methodName == methodName))
				{
					e.cancelled = true;
					invokes.Remove(e);
				}
			}
		}

		private static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (e.cancelled || Time.time + 1e-5f < e.time)
				{
					continue;
				}
				if (e.owner.destroyed)
				{
					invokes.Remove(e);
					continue;
				}
				invokes.Remove(e);
				MethodInfo m = Messages.Find(e.owner.GetType(), e.methodName, null);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.methodName + " couldn't be called.");
				}
				else
				{
					Messages.Call(e.owner, m, null);
				}
			}
		}

		// ---- scenes ----

		internal static void RequestScene(string name, AsyncOperation operation)
		{
			pendingScene = name;
			pendingOperation = operation;
		}

		private static void RunSceneLoad()
		{
			if (pendingScene == null)
			{
				return;
			}
			string name = pendingScene;
			AsyncOperation operation = pendingOperation;
			pendingScene = null;
			pendingOperation = null;
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.destroyed && go.transform.parent == null && !go.keptOnLoad)
				{
					DestroyNow(go);
				}
			}
			Application.loadedLevelName = name;
			Time.LevelLoaded();
			Action build;
			if (scenes.TryGetValue(name, out build))
			{
				build();
			}
			if (operation != null)
			{
				operation.isDone = true;
			}
		}
	}
}

// Stand-in for the engine's Animation, Animator and ParticleSystem (the engine is not here): they hold
// the values set on them and animate or emit nothing.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length;
	}

	public class Animation : Behaviour
	{
		public bool isPlaying { get; private set; }

		public bool Play()
		{
			isPlaying = true;
			return true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public struct AnimatorStateInfo
	{
		public int nameHash;
	}

	public struct AnimatorTransitionInfo
	{
		public int nameHash;
	}

	public struct AnimationInfo
	{
		public AnimationClip clip;
		public float weight;
	}

	// No state machine runs: a state is entered only by Play, and no transition ever happens.
	// Values are kept in lists, which Instantiate copies, so a copy does not share them.
	public class Animator : Behaviour
	{
		public float speed = 1f;
		public bool applyRootMotion;

		// Parameters by name hash; bools and triggers are 1 or 0.
		private List<int> parameterIds = new List<int>();
		private List<float> parameterValues = new List<float>();
		// The state last played and the weight, by layer.
		private List<int> layerStates = new List<int>();
		private List<float> layerWeights = new List<float>();

		public static int StringToHash(string name)
		{
			return (int)Crc32.Compute(Encoding.UTF8.GetBytes(name));
		}

		private float GetParameter(int id)
		{
			int i = parameterIds.IndexOf(id);
			return i < 0 ? 0f : parameterValues[i];
		}

		private void SetParameter(int id, float value)
		{
			int i = parameterIds.IndexOf(id);
			if (i < 0)
			{
				parameterIds.Add(id);
				parameterValues.Add(value);
			}
			else
			{
				parameterValues[i] = value;
			}
		}

		private static void SetAt<T>(List<T> list, int index, T value)
		{
			while (list.Count <= index)
			{
				list.Add(default(T));
			}
			list[index] = value;
		}

		public void SetFloat(string name, float value)
		{
			SetParameter(StringToHash(name), value);
		}

		public void SetFloat(int id, float value)
		{
			SetParameter(id, value);
		}

		// The damping is not simulated: the value is set at once.
		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			SetParameter(StringToHash(name), value);
		}

		public bool GetBool(string name)
		{
			return GetParameter(StringToHash(name)) != 0f;
		}

		public void SetBool(string name, bool value)
		{
			SetParameter(StringToHash(name), value ? 1f : 0f);
		}

		// A trigger stays set until reset, as no transition consumes it.
		public void SetTrigger(string name)
		{
			SetParameter(StringToHash(name), 1f);
		}

		public void ResetTrigger(string name)
		{
			SetParameter(StringToHash(name), 0f);
		}

		public void SetLayerWeight(int layer, float weight)
		{
			SetAt(layerWeights, layer, weight);
		}

		// Enters the state (its full-path hash) on the base layer.
		public void Play(int stateNameHash)
		{
			SetAt(layerStates, 0, stateNameHash);
		}

		public void Play(string stateName)
		{
			Play(StringToHash(stateName));
		}

		public bool IsInTransition(int layer)
		{
			return false;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.nameHash = layer < layerStates.Count ? layerStates[layer] : 0;
			return info;
		}

		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layer)
		{
			return new AnimatorTransitionInfo();
		}

		// A played state plays one placeholder clip of 1 s; before any Play there is none.
		public AnimationInfo[] GetCurrentAnimationClipState(int layer)
		{
			if (GetCurrentAnimatorStateInfo(layer).nameHash == 0)
			{
				return new AnimationInfo[0];
			}
			AnimationInfo info = new AnimationInfo();
			info.clip = new AnimationClip();
			info.clip.length = 1f;
			info.weight = 1f;
			return new AnimationInfo[] { info };
		}

		// No transition, so no next state.
		public AnimationInfo[] GetNextAnimationClipState(int layer)
		{
			return new AnimationInfo[0];
		}
	}

	public class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public Color startColor = Color.white;
		public float duration = 1f;
		public bool loop;
		private bool playing;
		private float startTime;

		// A system that does not loop stops after its duration of game time.
		public bool isPlaying
		{
			get { return playing && (loop || Time.time - startTime < duration); }
		}

		public void Play()
		{
			playing = true;
			startTime = Time.time;
		}

		// Emitting a burst runs the system like Play.
		public void Emit(int count)
		{
			Play();
		}

		public void Stop()
		{
			playing = false;
		}
	}
}

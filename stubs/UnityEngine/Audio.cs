// Stand-in for the engine's audio (the engine is not here): sources hold their values and play nothing
// aloud; a source is playing from Play until Stop, or until a clip that does not loop has run out.
namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic,
		Linear
	}

	public partial class AudioClip : Object
	{
		public float length;
	}

	public partial class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		public float minDistance = 1f;
		public float maxDistance = 500f;

		private bool started;
		private float startTime;

		// Sound runs in real time, not scaled by Time.timeScale; the pitch speeds it up.
		public bool isPlaying
		{
			get
			{
				if (!started || clip == null)
				{
					return false;
				}
				return loop || pitch == 0f || (Time.realtimeSinceStartup - startTime) * Mathf.Abs(pitch) < clip.length;
			}
		}

		public void Play()
		{
			started = true;
			startTime = Time.realtimeSinceStartup;
		}

		public void Stop()
		{
			started = false;
		}
	}

	public class AudioListener : Behaviour
	{
	}
}

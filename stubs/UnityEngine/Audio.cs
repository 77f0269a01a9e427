// Stand-in for the engine's audio (the engine is not here): sources hold their values and play nothing.
namespace UnityEngine
{
	public partial class AudioClip : Object
	{
		public float length;
	}

	public partial class AudioSource : Behaviour
	{
		public AudioClip clip;
	}
}

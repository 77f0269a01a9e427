/*
 * Maps hit surfaces to effect sets. GetFx by Transform reads the surface from a HitElementInfo on
 * that object; GetFx by surface returns the first matching entry in fxs. Both fall back to
 * defaultFx when there is no HitElementInfo or no match.
 */
using UnityEngine;

public class HitFXContainer : MonoBehaviour 
{
	[System.Serializable]
	public class HitFx
	{
		public HitSurfaceTypes surface;
		public GameObject particle;
		public AudioClip[] sounds;

		public AudioClip GetRandomSound()
		{
			if(sounds == null || sounds.Length == 0)
			{
				Debug.LogWarning("No sound set for explosion");
				return null;
			}
			
			// The integer Random.Range excludes its maximum, so any index from 0 to Length-1 may
			// be picked.
			return sounds[Random.Range(0, sounds.Length)];
		}
	}

	public enum HitSurfaceTypes { METAL, GLASS, AIR, CONCRETE, FLESH }
	public HitFx defaultFx;
	public HitFx[] fxs;

	public HitFx GetFx(Transform _target)
	{
		HitFx tFx = defaultFx;
		HitElementInfo hei = _target.GetComponent<HitElementInfo>();
		if(hei != null)
			tFx = GetFx(hei.surface);

		return tFx;
	}

	public HitFx GetFx(HitSurfaceTypes _surface)
	{
		HitFx tFx = defaultFx;
		
		foreach(HitFx hf in fxs)
		{
			if(hf.surface == _surface)
			{
				tFx = hf;
				break;
			}
				
		}

		return tFx;
	}
}

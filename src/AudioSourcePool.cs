using UnityEngine;
using System.Collections.Generic;

public class AudioSourcePool {

	LinkedList<AudioSource> audioSources;
	
	public AudioSourcePool(int _maxsounds, GameObject _parent, bool createAsSeparateGameObjects)
	{
		audioSources=new LinkedList<AudioSource>();
		
		for(int i=0;i<_maxsounds;i++)
		{
			GameObject gameObject;
			
			if(createAsSeparateGameObjects)
			{
				gameObject=new GameObject("AudioSource"+i);
				
				// Sets the new object to the position of the parent object.
				gameObject.transform.position=_parent.transform.position;
				// Sets the games object as a child of the parent.
				gameObject.transform.parent=_parent.transform;
			}
			else
			{
				// Without separate objects, every source lands on _parent itself and shares its
				// position.
				gameObject=_parent;
			}
		
			// One source per pass, so the pool holds exactly _maxsounds entries.
			AudioSource _audioSource=gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
			
			audioSources.AddLast(_audioSource);
		}
		
	}
	
	public AudioSource getAudioSource()
	{
		AudioSource newAudio=null;
		
		
		//Decide which sources is not playing right now
		
		foreach(AudioSource audioSource in audioSources)
		{
			if(!audioSource.isPlaying && !audioSource.loop)
			{
				newAudio=audioSource;
				break;
			}

		}
		
		//don't pick loop music
		
		if(newAudio==null) foreach(AudioSource audioSource in audioSources)
		{
			if(!audioSource.loop)
			{
				newAudio=audioSource;
				break;
			}
		}
		
		//if nothing was found, get the first one
		
		if(newAudio==null)
		{
			newAudio=audioSources.First.Value;
		}
		
		
		// Moving the chosen source to the end keeps the least recently handed out ones at the
		// front.
		audioSources.Remove(newAudio);
		audioSources.AddLast(newAudio);
		
		return newAudio;		
	}
	
	public void setVolume(float newVolume)
	{
	}
	
	public void FreeResources()
	{
		foreach(AudioSource audioSource in audioSources)
		{
			// Only clips are cleared; the sources and their GameObjects stay.
			audioSource.clip=null;	
		}
	}
}

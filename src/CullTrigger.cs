/*
 * When a player collider enters this trigger, swaps two groups of GameObjects: objectsToDisable
 * are deactivated and objectsToEnable are activated. At startup a coroutine waits for the end of
 * the frame and then deactivates both groups; Initialize repeats this but activates the enable
 * group.
 */
using UnityEngine;
using System.Collections;

public class CullTrigger : MonoBehaviour 
{
	public GameObject[] objectsToDisable; 
	public GameObject[] objectsToEnable; 
	
	void Awake()
	{
		StartCoroutine(DisableDelayedFixBathcing(false, false));
	}
	
	IEnumerator DisableDelayedFixBathcing(bool _optionA, bool _optionB)
	{
		yield return new WaitForEndOfFrame();
		
		ToggleObjects(objectsToDisable, _optionA);
		ToggleObjects(objectsToEnable, _optionB);
	}
	
	public void Initialize()
	{
		StartCoroutine(DisableDelayedFixBathcing(false, true));
	}
	
	void OnTriggerEnter(Collider _collider)
	{
		ColliderGetter _colliderGetter = _collider.GetComponent<ColliderGetter>();
		if( _colliderGetter != null )
		{
			// Only colliders carrying a ColliderGetter whose root is tagged Player cause the swap.
			if(_colliderGetter.root.CompareTag("Player"))
			{
				ToggleObjects(objectsToDisable, false);
				ToggleObjects(objectsToEnable, true);
			}
		}
	}
	
	public void ToggleObjects(GameObject[] _objects, bool _option)
	{
		for( int i=0; i < _objects.Length; i++)
		{
			_objects[i].SetActive(_option);
		}
	}
}

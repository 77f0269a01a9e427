using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The instances of one prefab. An inactive instance is free and is handed out again.
/// </summary>
public class Pool
{
	private readonly GameObject prefab;
	private readonly List<Poolable> elements = new List<Poolable>();

	public Pool(GameObject _prefab)
	{
		prefab = _prefab;
	}

	// Every instance, active or not.
	public IEnumerable<Poolable> pooledElements
	{
		get { return elements; }
	}

	public Poolable Get(Vector3 _position, Quaternion _rotation)
	{
		// Instances destroyed with their scene are forgotten.
		elements.RemoveAll(e => e == null);
		Poolable element = elements.Find(e => !e.gameObject.activeSelf);
		if (element == null)
		{
			GameObject instance = (GameObject)Object.Instantiate(prefab, _position, _rotation);
			element = instance.GetComponent<Poolable>();
			if (element == null)
			{
				element = instance.AddComponent<Poolable>();
			}
			elements.Add(element);
		}
		element.transform.position = _position;
		element.transform.rotation = _rotation;
		element.gameObject.SetActive(true);
		return element;
	}
}

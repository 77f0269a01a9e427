/*
 * Pools skid-mark objects under one parent: Create reuses a freed mark only once more than 32 are
 * free, otherwise instantiates one and records it in alives; Remove puts marks back on the free
 * list.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkidMarksController : MonoBehaviour 
{
	private static SkidMarksController instance;
	
	public Material[] material;
	public GameObject prefabTireMark;
	public Transform rootParent;
	
	public List<VehicleSkidMark> free = new List<VehicleSkidMark>();
	public List<VehicleSkidMark> alives = new List<VehicleSkidMark>();
	
	/// <summary>
	/// Lazily instantiates the SkidMarksController prefab from Resources; returns null if it is
	/// missing.
	/// </summary>
	public static SkidMarksController Instance 
	{
		get 
		{
			if (!instance)
			{
				Object prefab = Resources.Load("SkidMarksController");
				
				if (prefab == null) 
				{
					Debug.LogError("SkidMarksController prefab must exist in Resources folder");
					return null;
				}
				
				instance = ((GameObject) Instantiate(prefab)).GetComponent<SkidMarksController>();
				instance.name = "SkidMarksController";
			}
			
			return instance;
		}
	}
	
	public void OnApplicationQuit() 
	{
		instance = null ;
	}

	void Awake () 
	{
		// A controller already in the scene becomes the instance and gets a new TireParent.
		instance = this ;		
		rootParent = new GameObject().transform;
		rootParent.name = "TireParent";
	}
	
	public void Remove ( VehicleSkidMark _mark, bool _remove = false ) 
    {
        // A mark already free is not listed twice, so it is never handed to two users.
        if ( !free.Contains ( _mark ) ) free.Add ( _mark );
        if ( _remove ) _mark.gameObject.SetActive ( false );
	}
	
	public void RemoveAlives() 
    {
		foreach ( VehicleSkidMark mark in alives ) 
        {
			Remove( mark, true ) ;
		}
	}
	
	public void DeleteTires() 
    {
		Destroy( rootParent.gameObject ) ;
	}
	
	public VehicleSkidMark Create ( Vector3 _pos, Vector3 _right, int _texture, float _width, float _widthLast, float _dspX = 0, float _dspY = 0 ) 
    {
		// DeleteTires destroys the parent, so it is rebuilt here.
		if ( !rootParent ) 
        {
			rootParent = new GameObject().transform;
			rootParent.name = "TireParent";
		}
		
		VehicleSkidMark mark = null;
		
		if ( Instance.free.Count > 32 ) 
        {
			mark = Instance.free[0];
			Instance.free.RemoveAt ( 0 );
			mark.gameObject.SetActive ( true );
		}
		else 
        {
			mark = ((GameObject)Instantiate(Instance.prefabTireMark)).GetComponent<VehicleSkidMark>();
			mark.transform.parent = Instance.rootParent;
			Instance.alives.Add ( mark );
		}
		
		mark.Setup ( _pos, _right, _texture, _width, _widthLast, _dspX, _dspY );
		return mark ;
	}
	
	/// <summary>
	/// Builds one mark from a polyline of at least two points; each point's side vector comes from
	/// the next segment, the last from the segment before it.
	/// </summary>
	public VehicleSkidMark Create ( Vector3[] _pos, int _texture, float _width ) 
    {
		VehicleSkidMark firstMark = Create ( _pos[0], Normal(_pos[1]-_pos[0]), _texture, _width, _width, 0, 0 );
		for ( int i=1; i<_pos.Length-1; i++ ) 
        {
			firstMark.Set ( _pos[i], Normal(_pos[i+1]-_pos[i]), false );
		}
		firstMark.Set(_pos[_pos.Length-1], Normal(_pos[_pos.Length-1]-_pos[_pos.Length-2]), true);
		
		return firstMark ;
	}
	
	/// <summary>
	/// Turns a vector 90° in the XZ plane, keeping y: (1, 0, 0) becomes (0, 0, 1).
	/// </summary>
	public Vector3 Normal(Vector3 _v) 
    {
		return new Vector3(-_v.z, _v.y, _v.x);
	}
}

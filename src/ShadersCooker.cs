using UnityEngine;
using System.Collections.Generic;

public class ShadersCooker : MonoBehaviour {
	public List<Material> materialsToCook = new List<Material>();
	public Mesh cuadMesh;

	//private
	private Camera cookCamera;
	private Transform myTransform;
	private bool alreadyCooked;

	/// <summary>
	/// A depth -2 camera with an empty culling mask renders no scene objects; it exists so
	/// OnPostRender can draw the queued materials.
	/// </summary>
	private void Start() {
		cookCamera = gameObject.AddComponent<Camera>();
		cookCamera.nearClipPlane = 0.1f;
		cookCamera.farClipPlane = 1.0f;
		cookCamera.cullingMask = 0;
		cookCamera.depth = -2;

		myTransform = GetComponent<Transform>();
	}

	/// <summary>
	/// Only queues materials; they are drawn in the next OnPostRender of this camera.
	/// </summary>
	public void CookShaders(GameObject _gameObject) {
		cookCamera.enabled = true; //enable back the camera in case it has been disabled before
		alreadyCooked = false;
		bool actArive = _gameObject.activeSelf;

		//Cook the shader of object itself
		if(_gameObject.renderer != null) {
			Material[] itsMaterials = _gameObject.renderer.sharedMaterials;
			foreach(Material mat in itsMaterials) {
				if(mat != null) {
					materialsToCook.Add(mat);
				}
			}
		}

		// GetComponentsInChildren skips inactive objects, so the object is activated for the
		// search and its own state restored afterwards.
		_gameObject.SetActive(true);
		//Cook the child elements shaders
		Renderer[] childrenRenderers = _gameObject.GetComponentsInChildren<Renderer>();
		foreach(Renderer rend in childrenRenderers) {
			Material[] itsMaterials = rend.sharedMaterials;
			foreach(Material mat in itsMaterials) {
				if(mat != null) {
					materialsToCook.Add(mat);
				}
			}
		}

		_gameObject.SetActive(actArive);
	}

	private void Cook(Material _material) {
		if(_material != null) {
				GL.PushMatrix ();
				GL.LoadOrtho(); // use "identity" for the "normal" look. "LoadOrtho" is just convenient.
				_material.SetPass(0);

				Graphics.DrawMeshNow(cuadMesh, myTransform.position + new Vector3(-0.497f, -0.497f, 0), myTransform.rotation);
				GL.PopMatrix ();
		}
	}

	/// <summary>
	/// alreadyCooked limits this to one pass per CookShaders call. Without cuadMesh the queue is
	/// kept and the camera stays on.
	/// </summary>
	private void OnPostRender() {
		if(alreadyCooked || cuadMesh == null) {
			return;
		}

		alreadyCooked = true;

		foreach(Material mat in materialsToCook) {
			Cook(mat);
		}

		materialsToCook.Clear();

		cookCamera.enabled = false; //Disable the camera so render is not performed next frame
	}
}

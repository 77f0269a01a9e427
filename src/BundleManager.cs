using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Hands out the thumbnails of the cars and their skins, the textures "Thumbnails/&lt;car&gt;" and
/// "Thumbnails/&lt;car&gt;_&lt;skin&gt;", on the frame after they are asked for. It survives scene
/// loads.
/// </summary>
public class BundleManager : MonoBehaviour
{
	private static BundleManager instance;

	public static BundleManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<BundleManager>();
				if (instance == null)
				{
					GameObject go = new GameObject("BundleManager");
					instance = go.AddComponent<BundleManager>();
					DontDestroyOnLoad(go);
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// A missing car gets no thumbnail: null.
	/// </summary>
	public IEnumerator GetCarThumbnail(CarBuilder.GarageCar _car, Action<Texture> _onLoaded)
	{
		return LoadThumbnail(_car == null ? null : _car.GetUniqueName(), _onLoaded);
	}

	public IEnumerator GetSkinThumbnail(CarBuilder.GarageCar _car, int _skinIndex, Action<Texture> _onLoaded)
	{
		return LoadThumbnail(_car == null ? null : _car.GetUniqueName() + "_" + _skinIndex, _onLoaded);
	}

	private IEnumerator LoadThumbnail(string _name, Action<Texture> _onLoaded)
	{
		yield return null;
		_onLoaded(_name == null ? null : (Texture)Resources.Load("Thumbnails/" + _name, typeof(Texture)));
	}
}

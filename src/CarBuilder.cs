using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The catalogue of cars, on the Blackboard's object, and the builder of their models. A skin is a
/// texture, "Skins/&lt;car&gt;_&lt;skin&gt;", with its own colours; building or re-skinning a
/// model sets them on every material of its renderers.
/// </summary>
public class CarBuilder : MonoBehaviour
{
	[Serializable]
	public class Skin
	{
		public int cashPrice;
		public int goldPrice;
		public Color[] colors;
	}

	/// <summary>
	/// One car of the catalogue, and the owner of its upgrade tasks, one per part at a time.
	/// </summary>
	[Serializable]
	public class GarageCar : AbstractEntity
	{
		public string uniqueName;
		public string displayName;
		public Tiers tier;
		public bool isSpecial;
		public int cashPrice;
		public int goldPrice;
		public CarSpecs specs;
		public string primaryWeaponName;
		public string secondaryWeaponName;
		public GameObject carPrefab;
		public Skin[] skins;
		public int colorCashPrice;
		public int colorGoldPrice;
		public int defaultSkin;
		public int defaultColor;
		public bool copilotAvailable;

		public int skinsCount
		{
			get { return skins.Length; }
		}

		public string GetUniqueName()
		{
			return uniqueName;
		}

		/// <summary>
		/// The season the car belongs to, from 0: a tier and its special variant share one.
		/// </summary>
		public int GetTierGroup()
		{
			return (int)tier / 2;
		}

		public override int GetMaxActivesTasks()
		{
			return (int)CarSpecs.SpecType._MAX;
		}

		public override string GetId()
		{
			return uniqueName;
		}
	}

	public List<GarageCar> cars = new List<GarageCar>();

	/// <summary>
	/// The skin and colour each built model wears.
	/// </summary>
	private readonly Dictionary<GameObject, int[]> builtSkins = new Dictionary<GameObject, int[]>();

	/// <summary>
	/// Null when there is no such car.
	/// </summary>
	public GarageCar FindCar(string _uniqueName)
	{
		return cars.Find(c => c.uniqueName == _uniqueName);
	}

	/// <summary>
	/// As FindCar, and an unknown name is logged.
	/// </summary>
	public GarageCar GetCar(string _uniqueName)
	{
		GarageCar car = FindCar(_uniqueName);
		if (car == null)
			Debug.LogError("There's no car named '" + _uniqueName + "'");
		return car;
	}

	public string GetDisplayNameByUniqueName(string _uniqueName)
	{
		GarageCar car = GetCar(_uniqueName);
		return car != null ? car.displayName : string.Empty;
	}

	/// <summary>
	/// By tier, then by cash price; the two arrays list the cars in the same order.
	/// </summary>
	private List<GarageCar> SortedCars()
	{
		List<GarageCar> sorted = new List<GarageCar>(cars);
		sorted.Sort((a, b) => a.tier != b.tier ? a.tier.CompareTo(b.tier) : a.cashPrice.CompareTo(b.cashPrice));
		return sorted;
	}

	public string[] GetSortedCarDisplayNames()
	{
		return SortedCars().ConvertAll(c => c.displayName).ToArray();
	}

	public string[] GetSortedCarUniqueNames()
	{
		return SortedCars().ConvertAll(c => c.uniqueName).ToArray();
	}

	public Color[] GetSkinColors(string _carName, int _skinIndex)
	{
		return GetCar(_carName).skins[_skinIndex].colors;
	}

	public int GetSkinPrice(bool _isCash, string _carName, int _skinIndex)
	{
		Skin skin = GetCar(_carName).skins[_skinIndex];
		return _isCash ? skin.cashPrice : skin.goldPrice;
	}

	public int GetColorPrice(bool _isCash, string _carName, int _colorIndex)
	{
		GarageCar car = GetCar(_carName);
		return _isCash ? car.colorCashPrice : car.colorGoldPrice;
	}

	/// <summary>
	/// Builds the car's model under the parent, named after the car, and hands it to _onCreated;
	/// null when the car or its model is missing. A null name means the equipped car, and a skin
	/// or colour of -1 the one the car wears in the save (else its default). A showroom car (the
	/// menu's) stands still: its rigidbodies are kinematic.
	/// </summary>
	public IEnumerator CreateCar(Action<GameObject> _onCreated, Transform _parent, string _carName, bool _showroom, int _skinIndex, int _colorIndex)
	{
		if (_carName == null)
			_carName = Blackboard.saveGame.currentCar;
		GarageCar car = FindCar(_carName);
		if (car == null || car.carPrefab == null)
		{
			_onCreated(null);
			yield break;
		}

		GameObject model = (GameObject)Instantiate(car.carPrefab);
		model.name = car.uniqueName;
		model.transform.parent = _parent;
		model.transform.localPosition = Vector3.zero;
		model.transform.localRotation = Quaternion.identity;
		if (_skinIndex == -1)
			_skinIndex = Blackboard.saveGame.GetEquippedSkin(_carName) != -1 ? Blackboard.saveGame.GetEquippedSkin(_carName) : car.defaultSkin;
		if (_colorIndex == -1)
			_colorIndex = Blackboard.saveGame.GetEquippedColor(_carName) != -1 ? Blackboard.saveGame.GetEquippedColor(_carName) : car.defaultColor;
		ApplySkin(model, car, _skinIndex, _colorIndex);
		if (_showroom)
		{
			foreach (Rigidbody body in model.GetComponentsInChildren<Rigidbody>(true))
				body.isKinematic = true;
		}
		_onCreated(model);
	}

	/// <summary>
	/// Puts another skin and colour on a model built here; with _async it waits a frame first.
	/// </summary>
	public IEnumerator ChangeCarSkin(GameObject _car, bool _async, int _skinIndex, int _colorIndex)
	{
		if (_async)
			yield return null;
		GarageCar car = GetCar(_car.name);
		if (car != null)
			ApplySkin(_car, car, _skinIndex, _colorIndex);
	}

	/// <summary>
	/// Sets again the skin a model built here wears, as textures are lost when the application
	/// resumes.
	/// </summary>
	public void RefreshSkin(GameObject _car)
	{
		int[] skin;
		if (builtSkins.TryGetValue(_car, out skin))
			ApplySkin(_car, GetCar(_car.name), skin[0], skin[1]);
	}

	private void ApplySkin(GameObject _model, GarageCar _car, int _skinIndex, int _colorIndex)
	{
		Texture texture = (Texture)Resources.Load("Skins/" + _car.uniqueName + "_" + _skinIndex, typeof(Texture));
		Color color = _car.skins[_skinIndex].colors[_colorIndex];
		foreach (Renderer renderer in _model.GetComponentsInChildren<Renderer>(true))
		{
			foreach (Material material in renderer.materials)
			{
				material.mainTexture = texture;
				material.color = color;
			}
		}
		builtSkins[_model] = new int[] { _skinIndex, _colorIndex };
	}

	/// <summary>
	/// Gives the race's player or enemy slot a random car of the season (of that season only when
	/// _anySeasonUpToIt is false, as the daily races use the next season's cars), with a random
	/// skin and colour where asked, else the car's defaults, and the car's base level. The enemy
	/// also gets a random copilot.
	/// </summary>
	public void SetRaceRandomCar(int _season, Race _race, bool _isPlayer, bool _randomSkin, bool _randomColor, bool _anySeasonUpToIt)
	{
		List<GarageCar> pool = cars.FindAll(c => _anySeasonUpToIt ? c.GetTierGroup() <= _season : c.GetTierGroup() == _season);
		if (pool.Count == 0)
			pool = cars;
		GarageCar car = pool[UnityEngine.Random.Range(0, pool.Count)];
		int skin = _randomSkin ? UnityEngine.Random.Range(0, car.skinsCount) : car.defaultSkin;
		int color = _randomColor ? UnityEngine.Random.Range(0, car.skins[skin].colors.Length) : car.defaultColor;
		int level = car.specs.GetCarValue(CarSpecs.GetDefaultSpecs(), (int)car.tier);
		if (_isPlayer)
		{
			_race.playerCar = car.uniqueName;
			_race.playerSkin = skin;
			_race.playerColor = color;
			_race.playerLevel = level;
		}
		else
		{
			_race.enemyCar = car.uniqueName;
			_race.enemySkin = skin;
			_race.enemyColor = color;
			_race.enemyLevel = level;
			_race.enemyCopilot = Blackboard.copilotManager.GetRandomCopilot();
		}
	}
}

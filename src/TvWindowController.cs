/*
 * Shows the current car's name and level on a label pair and keeps them updated from save-game
 * car-change and upgrade events.
 */
using System;
using UnityEngine;

public class TvWindowController : MonoBehaviour
{
	[SerializeField]
	private UILabel carNameLbl;

	[SerializeField]
	private UILabel carLevelLbl;

	private CarBuilder builder;

	private void Start()
	{
		DRSaveGame loadedSaveGame = SaveGame<DRSaveGame>.LoadedSaveGame;
		this.builder = Blackboard.Instance.GetComponent<CarBuilder>();
		string text = loadedSaveGame.carDisplayName;
		// An empty display name disables the object before it subscribes to anything, so
		// OnDestroy's removals find no handlers.
		if (text == string.Empty)
		{
			base.gameObject.SetActive(false);
			return;
		}
		this.UpdateCar(text, loadedSaveGame.GetCarValue(loadedSaveGame.currentCar));
		loadedSaveGame.onCarChange += new DRSaveGame.CarChangeHandler(this.UpdateCar);
		loadedSaveGame.onCarUpgradeFinished += new DRSaveGame.CarUpgradeHandler(this.UpdateCarLevel);
	}

	private void OnDestroy()
	{
		DRSaveGame loadedSaveGame = SaveGame<DRSaveGame>.LoadedSaveGame;
		loadedSaveGame.onCarChange -= new DRSaveGame.CarChangeHandler(this.UpdateCar);
		loadedSaveGame.onCarUpgradeFinished -= new DRSaveGame.CarUpgradeHandler(this.UpdateCarLevel);
	}

	private void UpdateCar(string _carName, int _carLevel)
	{
		this.carNameLbl.text = _carName;
		// Reuses the level display. Only _carName and _carLevel matter to UpdateCarLevel.
		this.UpdateCarLevel(_carName, CarSpecs.SpecType._MAX, 0, _carLevel);
	}

	private void UpdateCarLevel(string _carName, CarSpecs.SpecType _spec, int _specLevel, int _carLevel)
	{
		this.carLevelLbl.text = _carLevel.ToString();
		// A car name containing a double-quote character gets " SP+" after its level.
		if (_carName.Contains("\""))
		{
			this.carLevelLbl.text += " SP+";
		}
	}
}

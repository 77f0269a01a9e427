/*
 * Draws a fuel gauge as a row of bar sprites: bars are white up to the current fuel, grey beyond
 * it, and hidden past the tank's maximum. Setup reads the starting values from the loaded save
 * game. After that, the save game's fuel-change and fuel-upgrade events keep the bars and the
 * background width in step. Setup runs once, from whichever of Start, ModifyFuel or GetFuelBar
 * comes first, guarded by isSettedUp. Each frame, a time label shows the first active fuel task's
 * formatted time, or is hidden when no fuel task is active.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class FuelWindowController : MonoBehaviour {
	/// <summary>
	/// Pixels the background grows per tank slot; the window width is minWidth plus maxQuantity
	/// times this.
	/// </summary>
	private const int BAR_WIDTH = 8;

	[SerializeField] private GameObject fuelDecreaseParticles = null;
	[SerializeField] private UISprite fuelWindow = null;
	[SerializeField] private UISprite[] fuelBars = null;
	[SerializeField] private UILabel timeLabel = null;
	[SerializeField] private int minWidth = 100;

	private int fuelQuantity = 0;
	private int maxQuantity = 0;
	private bool isSettedUp = false;

	private void Start() {
		if(!isSettedUp) Setup();
	}

	private void OnEnable() {
		// Subscribe to events
		if(Blackboard.Instance != null) {
			DRSaveGame saveGame = Blackboard.saveGame;
			saveGame.onFuelChange += ModifyFuel;	
			saveGame.onFuelUpgrade += UpgradeFuelTank;		
		}
	}

	private void OnDisable() {
		// Unsubscribe from events
		DRSaveGame saveGame = Blackboard.saveGame;
		saveGame.onFuelChange -= ModifyFuel;
		saveGame.onFuelUpgrade -= UpgradeFuelTank;		
	}	
			
	// Update is called once per frame
	void Update() {
		// Check that var is not nul
		if(timeLabel == null) return;

		// Do we have any active fuel tasks?
		List<Task<TaskTypes>> tasks = TaskManager<TaskTypes>.Instance.GetActiveTasks( TaskTypes.FUEL );
		if(tasks.Count > 0) {
			// yes! Show time label and set it up to the next task timestamp
			if(!timeLabel.gameObject.activeSelf) timeLabel.gameObject.SetActive( true );
			
			Task<TaskTypes> task = tasks[0];
			timeLabel.text = task.GetAutoFormatedDate( 0f );
		} else if(timeLabel.gameObject.activeSelf) {
			// no more tasks, hide the time label			
			timeLabel.gameObject.SetActive( false );
		}			
	}

    private void Setup() {
		isSettedUp = true;
        // Initialize with current values
        DRSaveGame saveGame = SaveGame<DRSaveGame>.LoadedSaveGame;
		maxQuantity = saveGame.maxFuel;
        fuelQuantity = saveGame.fuel;        
        // The loop starts at the current fuel, so bars below it keep their existing colour; with
        // fuel 3 and max 5 on an 8-bar array, bars 3 to 7 turn grey and bars 5 to 7 are also
        // hidden.
        for(int i = fuelQuantity; i < this.fuelBars.Length; i++) {              
            this.fuelBars[ i ].color = Color.grey;
			if(i >= maxQuantity) {	// hide unused bars					
				fuelBars[ i ].gameObject.SetActive( false );
			}
        }              
		// For example, minWidth 100 and a maximum of 5 give a width of 140.
		fuelWindow.width = minWidth + maxQuantity * BAR_WIDTH;
    }

	private void UpgradeFuelTank(int _previousMaxFuel, int _newMaxFuel) {
		// Show the new bars
		for(int i = _previousMaxFuel; i < _newMaxFuel; i++) {						
			fuelBars[ i ].gameObject.SetActive( true );
		}

		// Store new max level
		maxQuantity = _newMaxFuel;		

		// Resize background
		fuelWindow.width = minWidth + maxQuantity * BAR_WIDTH;				
	}

    public void ModifyFuel(int _totalFuel, bool _isEmpty, bool _isFull) {    		
		if(!isSettedUp) Setup();

		if(_totalFuel < fuelQuantity) {
            // Particles instantiatin, etc
            for(int i = fuelQuantity - 1; i >= _totalFuel; i--) {
                this.fuelBars[ i ].color = Color.grey;
                
                GameObject g = Instantiate(this.fuelDecreaseParticles) as GameObject;
                g.transform.parent = this.fuelBars[ i ].transform;
                g.transform.localPosition = Vector3.zero;
            }
        } else {
            // When the totals are equal, both loops are skipped and only the stored quantity is
            // rewritten.
            for(int i = fuelQuantity; i < _totalFuel; i++) {
                this.fuelBars[ i ].color = Color.white;
            }
        }    
        
        this.fuelQuantity = _totalFuel;
    }

	public UISprite GetFuelBar(int _index) {
		if( !isSettedUp ) Setup();

		// Bars beyond the tank maximum count as missing even if the array holds them.
		if(_index < 0 || _index >= maxQuantity || _index >= fuelBars.Length) return null;
		return fuelBars[_index];
	}
}

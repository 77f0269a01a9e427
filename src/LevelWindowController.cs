using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class LevelWindowController : MonoBehaviour {
    // ----------------------------------------
	// Serialize variables
	// ----------------------------------------	
	[SerializeField]private GameObject addExpParticles = null;

	// UI
	[SerializeField]private UISprite expBarSp = null;
	[SerializeField]private UISprite starSp = null;
	[SerializeField]private UILabel levelLbl = null;
    
    // ----------------------------------------
	// Private variables
	// ----------------------------------------
    private List<GameObject> particlesArray;    
    private int prevLevel;
    private int newLevel;
    private float prevExpPercent;

	// ----------------------------------------
	// Unity methods
	// ----------------------------------------
	void Start () {
        // Initialitzation
        this.particlesArray = new List<GameObject>();

		// Initialize values
		DRSaveGame saveGame = Blackboard.saveGame;
		this.prevLevel = saveGame.level;
		OnExpEarned( saveGame.GetExpPercent(), this.prevLevel, false );        
	}

	void OnEnable() {
		// Subscribe to events
		if(Blackboard.Instance != null) {
			Blackboard.saveGame.onExpEarned += OnExpEarned;
		}
	}
	
	void OnDisable() {
        // Kill all tweens!!!
        while(particlesArray.Count > 0) {
            GameObject g = particlesArray[ 0 ];
            HOTween.Kill( g.transform );
            particlesArray.Remove( g );
            DestroyImmediate( g );
        }
        HOTween.Kill( this.expBarSp );
        // Unsubscribe from events		
		Blackboard.saveGame.onExpEarned -= OnExpEarned;
	}
    	
	// On exp earned animate bar and level
	private void OnExpEarned(float _expPercent, int _newLevel) {
		OnExpEarned(_expPercent, _newLevel, true);
	}

    /// <summary>
    /// Without animation the label and bar jump straight to the values, as used for the initial
    /// state in Start.
    /// </summary>
    private void OnExpEarned(float _expPercent, int _newLevel, bool _animate) {
        if(!_animate) {
            ChangeLevel(_newLevel);
            expBarSp.fillAmount = _expPercent;            
            return;
        }

        // Level up!
        if(this.prevLevel != _newLevel) {
            this.prevExpPercent = _expPercent;
            this.newLevel = _newLevel;
            _expPercent = 1;
        }

        // We must animate bar filling progress
        // Time is twice the fill difference
        float time = _expPercent - this.expBarSp.fillAmount;
        time += time;
        // Particles travel across the bar width less 10, centred on the sprite: fill 0 maps to
        // minus half the width, fill 1 to plus half.
        float expBarWidth = this.expBarSp.width - 10;
        Vector3 endVector = new Vector3(expBarWidth * (_expPercent - 0.5f), 0, 1);
        Vector3 initVector = new Vector3(expBarWidth * (this.expBarSp.fillAmount - 0.5f), 0, 1);

        // Add new particles        
        GameObject g = Instantiate(this.addExpParticles) as GameObject;
        // Deactivated while reparented and positioned so it starts emitting from the start point.
        g.SetActive(false);
        g.transform.parent = this.expBarSp.transform;
        g.transform.localPosition = initVector;
        g.SetActive(true);
        
        // Add to the particles list
        this.particlesArray.Add( g );
        
        // Make sure bar is not already animating
        HOTween.Kill( this.expBarSp );

        // Make both go to the end position
        HOTween.To( g.transform, time, new TweenParms().Prop( "localPosition", endVector ).Ease(EaseType.EaseInOutCubic));
        HOTween.To( expBarSp, time, new TweenParms().Prop( "fillAmount", _expPercent ).Ease(EaseType.EaseInOutCubic).OnComplete( OnBarTweenFinished ) );

        // Start destrcutio coroutine
        StartCoroutine(DestroyParticles(time, g));
    }

    private void OnBarTweenFinished() {
        // Check if bar is full to animate the next level
        if(expBarSp.fillAmount == 1) {                                
            ChangeLevel(++prevLevel);
            expBarSp.fillAmount = 0;
            // Reuses the animated path; if the level still differs another full bar runs, one per
            // level gained.
            OnExpEarned(this.prevExpPercent, this.newLevel);
        }        
    }

    private IEnumerator DestroyParticles( float _delay, GameObject _particles ) {           
        // Small delay from the end of the animation
        yield return new WaitForSeconds(_delay + 2);
        HOTween.Kill( _particles.transform );
        particlesArray.Remove(_particles);
        DestroyImmediate(_particles);
    }

    private void ChangeLevel(int _newLevel) {
        levelLbl.text = Localization.Get( "_LEVEL" ) + " " + _newLevel;
    }

    /// <summary>
    /// Rebuilds the label when the language changes.
    /// </summary>
    private void OnLocalize() {
        ChangeLevel( prevLevel );
    }
}

/*
 * Chooses a rendering quality preset and exposes it as read-only flags and multipliers for other
 * components, announcing each change through OnQualityChange. Instance returns an existing
 * component or creates one that persists across scene loads, and that component's Awake runs
 * DetectQuality. DetectQuality writes baseline settings, then loads the saved level from
 * PlayerPrefs. ChangeQuality stores the level, applies the preset for that number, forces a few
 * values afterwards and raises the event. ModifyCurrentQualityLevel moves the level by a relative
 * amount.
 */
using UnityEngine;


public class QualitySettingsConfigurator : MonoBehaviour 
{
	public delegate void QualityChangeDelegate();

	#region Public members
	public event QualityChangeDelegate OnQualityChange;
	public float ResolutionMultiplier {get;private set;}
	public bool UseTextureAntialias {get;private set;}
	public bool EnableBloom {get;private set;}
	public float CameraFarPlaneMultiplier { get;private set; }
	public bool UseReflexions { get; private set; }
	public bool UseFog { get; private set;}
	public bool UseIncandescenceEffect { get; private set;}
	public bool UseBulletHoleDecals { get; private set; }
	public bool UseHitFX { get; private set; }
	public bool UseFlares { get; private set; }
	public bool MotionBlur { get; private set; }
	public bool DoFEffect { get; private set; }
	public float cullMultiplier { get; private set; }
	public bool colorCorrection { get; private set; }
	#endregion
	
	#region Private members
	private static QualitySettingsConfigurator instance;
	/// <summary>
	/// This is used when no saved choice exists. Afterwards it holds the last level passed to
	/// ChangeQuality, including values outside 1 to 6.
	/// </summary>
	private int qualityLevel = 6;
	#endregion
	
	#region Public methods

	public static QualitySettingsConfigurator Instance 
	{	
		get {			
			if (instance == null)
			{
				// A component already in the scene is preferred. A new GameObject is created,
				// named and kept across loads only when none is found.
				QualitySettingsConfigurator qualitySettings = FindObjectOfType<QualitySettingsConfigurator>();
				if (qualitySettings != null)
				{
					instance = qualitySettings;
				}
				else
				{
					GameObject newSingletonObject = new GameObject();
					instance = newSingletonObject.AddComponent<QualitySettingsConfigurator>();
					instance.name = "(instance)QualitySettingsConfigurator";
					DontDestroyOnLoad(newSingletonObject);
				}
			}
			
			if (instance == null) Debug.LogError("You must create a GameObject with QualitySettingsConfigurator script attached to the scene");
			
			return instance;
		}
	}
	
	public static void Initialize()
	{
		instance = Instance;
	}
	
	private void Awake()
	{
		DetectQuality();
	}
	
	private void DetectQuality()
	{	
		// The lines below and the chosen preset overwrite most of these baselines. Only values a
		// preset leaves alone keep what is set here, such as colorCorrection in presets 3 to 6.
		QualitySettings.SetQualityLevel(3);
		QualitySettings.pixelLightCount = 1;
		EnableBloom = true;
		ResolutionMultiplier = 1f;
		UseTextureAntialias = true;
		QualitySettings.masterTextureLimit = 0;
		CameraFarPlaneMultiplier = 1.5f;
		UseReflexions = true;
		UseFog = true;
		UseIncandescenceEffect = true;
		Texture.SetGlobalAnisotropicFilteringLimits (1, 9);
		UseBulletHoleDecals = true;
		UseHitFX = true;
		UseFlares = true;
		MotionBlur = true;
		DoFEffect = true;
		colorCorrection = false;
		cullMultiplier = 2.0f;
		Shader.globalMaximumLOD = 10000;

			MotionBlur = false;
			UseReflexions = false;
			EnableBloom = false;
	
			// Get Quality settings from player prefs
			int currentQualitySetting = PlayerPrefs.GetInt("AndroidQualitySetting");
	
			// If isQualitySaved is not set to true, set QualitySetting manually 
			if(PlayerPrefs.GetInt("isQualitySaved")==0)
			{
				currentQualitySetting = qualityLevel;
			}
	
			ChangeQuality(currentQualitySetting);
	}
	
	// Function for testing
	public bool isIpad ()
	{
		return false;
	}
	
	private void ChangeQuality(int _qualityLvl)
	{
		// The level is stored unchanged, so a value such as 0 or 7 is written and selects the
		// default preset again on the next launch.
		PlayerPrefs.SetInt("AndroidQualitySetting", _qualityLvl);
		qualityLevel = _qualityLvl;//So we know what's is current quality level saved in ddol here and not in the class that users ask for it
		
		// With more than 600 MB of system memory, textures stay at full resolution. Otherwise they
		// drop one mip level.
		if (SystemInfo.systemMemorySize > 600)
		{
			QualitySettings.masterTextureLimit = 0;
		}else
		{
			QualitySettings.masterTextureLimit = 1;
		}
		
		// Levels 1 to 6 run from cheapest to richest. Any other value, including 0, negatives and
		// 7 or more, takes the default branch, whose far plane and cull multipliers are lower than
		// any numbered preset.
		switch( _qualityLvl )
		{
			// High performance
        	case 1: 
				QualitySettings.SetQualityLevel(2,true);
				QualitySettings.pixelLightCount = 0;
				ResolutionMultiplier = 0.6f;
				UseTextureAntialias = false;
				EnableBloom = false;
				CameraFarPlaneMultiplier = 1.0f;
				UseReflexions = false;
				UseFog = false;
				UseIncandescenceEffect = false;
				Texture.SetGlobalAnisotropicFilteringLimits (0, 1);
				UseBulletHoleDecals = false;
				UseHitFX = false;
				UseFlares = false;
				cullMultiplier = 1.0f;
				colorCorrection = false;
				break;
			case 2:
				QualitySettings.SetQualityLevel(2,true);
				QualitySettings.pixelLightCount = 0;
				ResolutionMultiplier = 0.7f;
				UseTextureAntialias = false;
				EnableBloom = false;
				CameraFarPlaneMultiplier = 1.0f;
				UseReflexions = false;
				UseFog = true;
				UseIncandescenceEffect = false;
				Texture.SetGlobalAnisotropicFilteringLimits (0, 1);	
				UseBulletHoleDecals = false;
				UseHitFX = false;
				UseFlares = false;
				colorCorrection = false;
				cullMultiplier = 1.0f;
				break;
			case 3:
				QualitySettings.SetQualityLevel(2,true);
				QualitySettings.pixelLightCount = 1;
				ResolutionMultiplier = 0.8f;
				UseTextureAntialias = false;
				EnableBloom = false;
				CameraFarPlaneMultiplier = 1.0f;
				UseReflexions = false;
				UseFog = true;
				UseIncandescenceEffect = false;
				Texture.SetGlobalAnisotropicFilteringLimits (0, 1);
				UseBulletHoleDecals = false;
				UseHitFX = false;
				UseFlares = true;
				cullMultiplier = 1.0f;
				break;
			case 4:
				QualitySettings.SetQualityLevel(2,true);
				QualitySettings.pixelLightCount = 1;
				ResolutionMultiplier = 0.8f;
				UseTextureAntialias = false;
				EnableBloom = true;
				CameraFarPlaneMultiplier = 1.5f;
				UseReflexions = false;
				UseFog = true;
				UseIncandescenceEffect = false;
				Texture.SetGlobalAnisotropicFilteringLimits (0, 1);
				UseBulletHoleDecals = false;
				UseHitFX = true;
				UseFlares = true;
				cullMultiplier = 1.0f;
				break;
			case 5:
				QualitySettings.SetQualityLevel(2,true);
				QualitySettings.pixelLightCount = 1;
				ResolutionMultiplier = 0.8f;
				UseTextureAntialias = true;
				EnableBloom = true;
				CameraFarPlaneMultiplier = 1.2f;
				UseReflexions = false;
				UseFog = true;
				UseIncandescenceEffect = false;
				Texture.SetGlobalAnisotropicFilteringLimits (0, 3);
				UseBulletHoleDecals = false;
				UseHitFX = true;
				UseFlares = true;
				cullMultiplier = 1.5f;
				break;
			case 6:
				QualitySettings.SetQualityLevel(2,true);
				QualitySettings.pixelLightCount = 1;
				ResolutionMultiplier = 0.8f;
				UseTextureAntialias = true;
				EnableBloom = true;
				CameraFarPlaneMultiplier = 1.5f;
				UseReflexions = false;
				UseFog = true;
				UseIncandescenceEffect = false;
				Texture.SetGlobalAnisotropicFilteringLimits (0, 9);
				UseBulletHoleDecals = false;
				UseHitFX = true;
				UseFlares = true;
				cullMultiplier = 1.5f;
				break;
			
			// Lower performance
			default:
				QualitySettings.SetQualityLevel(2,true);
				QualitySettings.pixelLightCount = 0;
				ResolutionMultiplier = 0.6f;
				UseTextureAntialias = false;
				EnableBloom = false;
				CameraFarPlaneMultiplier = 0.8f;
				UseReflexions = false;
				UseFog = false;
				UseIncandescenceEffect = false;
				Texture.SetGlobalAnisotropicFilteringLimits (0, 1);
				UseBulletHoleDecals = false;
				UseHitFX = false;
				UseFlares = false;
				MotionBlur = false;
				cullMultiplier = 0.7f;
				colorCorrection = false;
				break;
		}
		// This runs after every preset, so the LOD cap always ends at 490 and depth of field and
		// motion blur always end off. QualityAutoConfig compares this cap against 500.
		Shader.globalMaximumLOD = 490;
		DoFEffect = false;
		MotionBlur = false;
		
		if (OnQualityChange != null) OnQualityChange();
	}
	
	#endregion
	
	#region Public functions
	public bool ModifyCurrentQualityLevel(int _variation)
	{
		bool firstTimeSetEnabled = false;
		// At level 1, a variation of -1 gives 0, which selects the default preset and returns
		// true. At level 6, +1 gives 7, which also selects the default preset but returns false.
		int newQualityLvl = qualityLevel + _variation;
		
		ChangeQuality(newQualityLvl);
		
		if(newQualityLvl<=0)
		{
			firstTimeSetEnabled = true;
		}
 
		return firstTimeSetEnabled;
	}
	#endregion
}

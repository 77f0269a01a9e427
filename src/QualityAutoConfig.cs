/*
 * Applies the QualitySettingsConfigurator singleton's values to the main camera and to global
 * render settings, and reapplies them each time the configurator raises OnQualityChange. Awake
 * caches the configurator, the scene's ScreenResolutionChanger, the camera's original far clip
 * plane and its AmplifyColorEffect, then runs ChangeQuality once. Unity calls Awake before
 * OnEnable, so the configurator is already cached when the handler is subscribed.
 */
using UnityEngine;
using IxvoZo;

public class QualityAutoConfig : MonoBehaviour
{
	
	#region Public memebers
	public Material planarRelfectionMaterial;
	public Material originalPlanarReflectioMaterial;
	public Material originalLowQualityMaterial;
	#endregion
	
	#region Private memebers
	private QualitySettingsConfigurator qualitySettingConfigurator;
	private ScreenResolutionChanger screenResolutionChanger;
	private AmplifyColorEffect amplify;
	/// <summary>
	/// This is captured once in Awake, so each ChangeQuality scales from the scene's own value and
	/// not from the last result. With 1000 and a multiplier of 1.5, every call gives 1500, never
	/// 2250.
	/// </summary>
	private float originalFarPlane;
	#endregion
	
	#region Unity Methods
	private void Awake()
	{
		Application.targetFrameRate = 60;
		qualitySettingConfigurator = QualitySettingsConfigurator.Instance;
		screenResolutionChanger = FindObjectOfType<ScreenResolutionChanger>();
		originalFarPlane = Camera.main.farClipPlane;
		amplify = Camera.main.GetComponent<AmplifyColorEffect>();
		ChangeQuality();
	}
	
	private void OnEnable()
	{
		qualitySettingConfigurator.OnQualityChange += HandleonQualityChange;
	}
	
	private void HandleonQualityChange()
	{
		ChangeQuality();
	}
	
	public void ChangeQuality()
	{
		
		// Without a ScreenResolutionChanger in the scene, nothing is applied: no shadows, fog, far
		// plane or effects.
		if (screenResolutionChanger == null) return;
		
		float resMultiplier = 1f;
		
		// Only the main menu, with texture antialiasing on and not on Android, gets closer
		// four-cascade shadows and a 1.2 resolution boost.
		if (Application.loadedLevelName == "MainMenu" && 
			qualitySettingConfigurator.UseTextureAntialias &&
			Application.platform != RuntimePlatform.Android)
		{
			resMultiplier = 1.2f;
			
			// Change shadows
			QualitySettings.shadowDistance = 12;
			QualitySettings.shadowCascades = 4;
			// Set enabled anti-aliasing (Only for main menu)
			screenResolutionChanger.textureAntialias = 2;
		}else{
			// Change shadows
			QualitySettings.shadowDistance = 30;
			QualitySettings.shadowCascades = 2;
			// Disable Anti-aliasing
			screenResolutionChanger.textureAntialias = 1;
		}

		// The preset multiplier is scaled by the menu boost. For example, the 0.8 of presets 3 to
		// 6 becomes 0.96 in the main menu and stays 0.8 elsewhere.
		screenResolutionChanger.resolutionMultiplier = qualitySettingConfigurator.ResolutionMultiplier * resMultiplier;
		Camera.main.farClipPlane = originalFarPlane * qualitySettingConfigurator.CameraFarPlaneMultiplier;
		EnablePostProcess(Camera.main.GetComponent<FastBloom>(), qualitySettingConfigurator.EnableBloom);
		
		screenResolutionChanger.Initialize(new Camera[]{Camera.main});
		
		ReflectionFx fx = Camera.main.GetComponent<ReflectionFx>();
		// Only the first reflective material gets the lightmap shader before the effect is turned
		// off.
		if (!qualitySettingConfigurator.UseReflexions)
		{
			fx.reflectiveMaterials[0].shader = Shader.Find("Bravo/Unlit/Texture Lightmap");
			fx.enabled = false;
		}
		
		RenderSettings.fog = qualitySettingConfigurator.UseFog;
		
		if (Application.loadedLevelName != "MainMenu")
		{
			if (QualitySettingsConfigurator.Instance.MotionBlur)
			{
				AmplifyMotionEffect ampMotion = Camera.main.gameObject.AddComponent<AmplifyMotionEffect>();
				ampMotion.QualityLevel = AmplifyMotion.Quality.Mobile; // For first person camera
				ampMotion.QualitySteps = 1; // For first person camera
				ampMotion.MotionScale = 3.5f; // For first person camera
				ampMotion.MinVelocity = 1; // For first person camera
				ampMotion.MaxVelocity = 18; // For first person camera
				ampMotion.workerThreads = 0;
				ampMotion.AutoRegisterObjs = false;
			}
			
			// DoF in power UP
			if (QualitySettingsConfigurator.Instance.DoFEffect)
			{
				DepthOfFieldScatter dof = Camera.main.gameObject.AddComponent<DepthOfFieldScatter>();
				dof.blurSampleCount = DepthOfFieldScatter.BlurSampleCount.Low;
				dof.maxBlurSize = 3.5f;
			}
		}
		
		//Planar Reflections
		if (Shader.globalMaximumLOD < 500)
		{
			if (planarRelfectionMaterial != null)
				planarRelfectionMaterial.shader = originalLowQualityMaterial.shader;
			
		}
		else if (planarRelfectionMaterial != null)
		{
			planarRelfectionMaterial.shader = originalPlanarReflectioMaterial.shader;
		}
		
		//Color Correction
		if (!QualitySettingsConfigurator.Instance.colorCorrection)
		{
			if (amplify != null)
			amplify.enabled = false;
		}
	}
	
	private void EnablePostProcess(MonoBehaviour postProcess, bool enable)
	{
		if (postProcess != null)
			postProcess.enabled = enable;
	}

	private void OnDisable()
	{
		qualitySettingConfigurator.OnQualityChange -= HandleonQualityChange;
	}
	#endregion
}

/*
 * Shows the enemy car's WeakPartsXRay objects through an x-ray screen material while the power-up
 * runs. ToggleOn turns off camera bloom and both cars' flares, swaps the render material and shows
 * those objects. ToggleOff reverses each of these steps.
 */
using UnityEngine;
using IxvoZo;

public class PowerUpXRay : PowerUps
{	
	public Material xrayMaterial;
	private Material originalXrayMaterial;
	private ScreenResolutionChanger screenResolutionChanger;
	
	protected override void Initialize ()
	{
		screenResolutionChanger = (ScreenResolutionChanger) FindObjectOfType(typeof(ScreenResolutionChanger));
		if (screenResolutionChanger==null)
		{
			Debug.LogError("[ERROR] The ScreenResolution changer object is disabled or not in the scene");
		}
		else
		{
			originalXrayMaterial = screenResolutionChanger.renderMaterial;
			xrayMaterial.mainTexture = originalXrayMaterial.mainTexture;
		}
		
		// Keeps the duration timer in the base Update stopped until Toggle(true) enables the
		// component.
		this.enabled = false;
	}
	
	protected override void ToggleOn ()
	{
		Camera.main.GetComponent<FastBloom>().enabled = false;
		screenResolutionChanger.renderMaterial = xrayMaterial;
		GameMode.Instance.EnemyVehicle.CarTransform.GetComponent<WeakPartsXRay>().ToggleObjects(true);
		GameMode.Instance.EnemyVehicle.CarTransform.GetComponent<FXController>().ToggleFlares(false);
		GameMode.Instance.PlayerVehicle.CarTransform.GetComponent<FXController>().ToggleFlares(false);
	}

	protected override void ToggleOff ()
	{
		screenResolutionChanger.renderMaterial = originalXrayMaterial;
		GameMode.Instance.EnemyVehicle.CarTransform.GetComponent<WeakPartsXRay>().ToggleObjects(false);
		GameMode.Instance.EnemyVehicle.CarTransform.GetComponent<FXController>().ToggleFlares(true);
		GameMode.Instance.PlayerVehicle.CarTransform.GetComponent<FXController>().ToggleFlares(true);
		// Bloom comes back only if the quality settings allow it; otherwise it stays off after
		// ToggleOn turned it off.
		if(QualitySettingsConfigurator.Instance.EnableBloom)
		{
			Camera.main.GetComponent<FastBloom>().enabled = true;	
		}
	}
}

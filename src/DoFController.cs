/*
 * Switches a DepthOfFieldScatter on the same object between the presets in dofConfigs, either
 * instantly or blended over time. Every public entry point does nothing when the DoF quality
 * setting is off. Start disables this component when no DepthOfFieldScatter is present; otherwise
 * it snaps to the None preset. ChangeDoF stops any running blend before starting another. The
 * blend coroutine lerps all four values toward the preset with a growing factor, restarts itself
 * until they approximately match, and then turns the effect off if both the current and target
 * blur are zero.
 */
using UnityEngine;
using System.Collections;

public class DoFController : MonoBehaviour {

[System.Serializable]
public class DofConfigs {
	public DOF_CONFIGS configType;
	public float focalDistance;
	public float focalSize;
	public float aperture;
	public float maxBlurSize = 3.5f;
}

public enum DOF_CONFIGS {
	BulletTime,
	Focus,
	StartLine,
	None
}

public DofConfigs[] dofConfigs;

private float originalMaxBlurDistance;
private DepthOfFieldScatter dof;
private float timeCounter;
private float changeSpeed;
private DofConfigs currentConfig;

void Start () {

    if(!QualitySettingsConfigurator.Instance.DoFEffect){ return; }

	dof = GetComponent<DepthOfFieldScatter>();

	if(dof == null){
		enabled = false;
	}

	if(enabled){
		originalMaxBlurDistance = dof.maxBlurSize;

		ChangeDoF(0, DOF_CONFIGS.None, true);
	}
}

/// <summary>
/// Uses dof, which Start sets only when the DoF quality setting is on.
/// </summary>
public void SetTarget(Transform _target){

    if(!QualitySettingsConfigurator.Instance.DoFEffect){ return; }


	dof.focalTransform = _target;
}

public void ChangeDoF(float _time, DOF_CONFIGS _config, bool instant = false){

    if(!QualitySettingsConfigurator.Instance.DoFEffect){ return; }

	StopAllCoroutines();

	currentConfig = GetDoFConfig(_config);

	// Only a blend that ends at zero blur turns the effect off again. An instant change to zero
	// blur leaves it enabled.
	if(currentConfig.maxBlurSize > 0){
		dof.enabled = true;
	}

	if(instant){
		dof.focalLength = currentConfig.focalDistance;
		dof.focalSize = currentConfig.focalSize;
		dof.aperture = currentConfig.aperture;
		dof.maxBlurSize = currentConfig.maxBlurSize;
	}else{
		timeCounter = 0;
		// changeSpeed is the inverse of the duration, so 0.5 seconds gives 2 and the lerp factor
		// reaches 1 after about half a second.
		changeSpeed = 1 / _time;

		StartCoroutine(ChangeDofOverTime());
	}
}

IEnumerator ChangeDofOverTime(){

	dof.focalLength = Mathf.Lerp(dof.focalLength, currentConfig.focalDistance, timeCounter);
	dof.focalSize = Mathf.Lerp(dof.focalSize, currentConfig.focalSize, timeCounter);
	dof.aperture = Mathf.Lerp(dof.aperture, currentConfig.aperture, timeCounter);
	dof.maxBlurSize = Mathf.Lerp(dof.maxBlurSize, currentConfig.maxBlurSize, timeCounter);

	timeCounter += Time.deltaTime * changeSpeed;
	yield return new WaitForEndOfFrame();

	if(!Mathf.Approximately(dof.focalLength, currentConfig.focalDistance) || !Mathf.Approximately(dof.focalSize, currentConfig.focalSize) || !Mathf.Approximately(dof.aperture, currentConfig.aperture) || !Mathf.Approximately(dof.maxBlurSize, currentConfig.maxBlurSize)){
		StartCoroutine(ChangeDofOverTime());
	}

	if(Mathf.Approximately(dof.maxBlurSize, 0) && Mathf.Approximately(currentConfig.maxBlurSize, 0)){
		dof.enabled = false;
	}
}

/// <summary>
/// Returns the first preset with a matching type, or null. ChangeDoF needs a preset for every
/// config it is given.
/// </summary>
DofConfigs GetDoFConfig(DOF_CONFIGS _configID){

	for(int i = 0; i < dofConfigs.Length; i++){
		if(dofConfigs[i].configType == _configID){
			return dofConfigs[i];
		}
	}

	return null;
}
}

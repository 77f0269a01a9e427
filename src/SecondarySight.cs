/*
 * A weapon sight that enlarges an aiming reticle as spread grows. Awake records the reticle's
 * starting scale. Initialize works out the scale added at full spread, and SetSpread adds that
 * amount times progress to the starting scale.
 */
using UnityEngine;

public class SecondarySight : WeaponSight {
	
	public Transform aimingReticle;
	public Vector3 maxScale;
	
	Vector3 targetScale;
	Vector3 originalScale;
	
	protected override void Awake()
	{
		base.Awake();
		originalScale = aimingReticle.localScale;
	}
	
	public override void Initialize(Weapon _weapon, float _maxSpread, float _initialSpread = 0)
	{
		base.Initialize(_weapon, _maxSpread, _initialSpread);
		
		if ( maxSpread < _weapon.maxSpread )
		{
			Debug.LogError( "Weapon: " +_weapon+ " spread is major than maxSpread: " +maxSpread );
			targetScale = maxScale;
		}
		else
		{
			// For example, with maxScale 1, weapon maxSpread 5 and sight range 0–10, targetScale
			// is 0.5, so at progress 1 the reticle is the original scale plus 0.5.
			targetScale = maxScale * (_weapon.maxSpread / (maxSpread - minSpread));
		}
		
	}
	
	protected override void SetSpread(float _progress)
	{
		Vector3 newScale = targetScale * _progress + originalScale;
		aimingReticle.localScale = newScale;
	}
	
}

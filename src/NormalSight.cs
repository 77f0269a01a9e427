/*
 * Spreads four crosshair lines apart in step with the weapon's spread. Initialize works out the
 * full displacement once, and SetSpread scales it by the current progress.
 */
using UnityEngine;

public class NormalSight : WeaponSight {

	public Transform topCrossLineSp;
	public Transform bottomCrossLineSp;
	public Transform leftCrossLineSp;
	public Transform rightCrossLineSp;

	public float maxDisplacement;

	float displacement;

	public override void Initialize(Weapon _weapon, float _maxSpread, float _initialSpread = 0) {
		base.Initialize(_weapon, _maxSpread, _initialSpread);

		// Example for the ratio branch: a weapon spread of 2, a range of 0 to 4 and a
		// maxDisplacement of 20 give 10.
		if(maxSpread < _weapon.maxSpread) {
			displacement = maxDisplacement;
		} else {
			displacement = ((_weapon.maxSpread/(maxSpread - minSpread)) * maxDisplacement);
		}
	}

	protected override void SetSpread(float _progress){
		// With progress 0.5 and a displacement of 10, each line sits 5 units from the centre.
		float actualDisplacement = _progress * displacement;

		topCrossLineSp.localPosition = Vector3.up * actualDisplacement;
		rightCrossLineSp.localPosition = Vector3.right * actualDisplacement;
		bottomCrossLineSp.localPosition = -Vector3.up * actualDisplacement;
		leftCrossLineSp.localPosition = -Vector3.right * actualDisplacement;
	}

}

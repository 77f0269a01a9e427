/// <summary>
/// Weapon contract made of a pair of calls, trigger press and trigger release.
/// </summary>
public interface IWeapon {
	void PressTrigger();
	void ReleaseTrigger();
}

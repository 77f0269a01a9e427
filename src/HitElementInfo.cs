/*
 * Inspector data attached to a collider. HitFXContainer.GetFx reads its surface to choose hit
 * effects, and it also carries a part name, a damage multiplier and a damage type.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class HitElementInfo : MonoBehaviour 
{
	public enum HitParts { BODY, ENGINE, PILOT, WHEEL, HEAVY_ARMOR, PRIMARY_WEAPON, SECONDARY_WEAPON, FUEL_TANK, COPILOT, NONE  }

	public HitFXContainer.HitSurfaceTypes surface;
	public HitParts elementName;
	public float damageModifier = 1;
	public LifeModule.DamageTypes damageType = LifeModule.DamageTypes.NORMAL;
}

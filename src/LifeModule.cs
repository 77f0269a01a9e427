using UnityEngine;

/// <summary>
/// Health of a car or a destructible object. Life stays between 0 and maxLife; it starts full.
/// Effective damage is the raw damage times damageModifier and HackDamageModifier, and none while
/// invulnerable. Weapons work it out first with CalculteDamage (their hit part's own modifier then
/// applies on top) and pass it to ApplyDamage already calculated.
/// </summary>
public class LifeModule : MonoBehaviour
{
	public enum DamageTypes { NONE, NORMAL, REDUCED, HEAVY, CRITICAL, WEAPON, COLLISION }

	public delegate void LifeChangeHandler(GameObject _killer, Transform _hitPart, Vector3 _hitPosition, Vector3 _hitNormal, float _oldLife, float _newLife, DamageTypes _type);
	public delegate void KillHandler(GameObject _killer, Vector3 _hitPosition, Vector3 _hitNormal);

	public event LifeChangeHandler OnLifeChange;
	// Raised once, when life reaches 0.
	public event KillHandler OnKill;

	public float maxLife = 100f;
	public float damageModifier = 1f;
	public bool invulnerable;

	// A hidden multiplier on all damage taken; damage labels divide it out again.
	[SerializeField] private float hackDamageModifier = 1f;

	private float life;

	public float HackDamageModifier
	{
		get { return hackDamageModifier; }
	}

	private void Awake()
	{
		life = maxLife;
	}

	public float GetCurrentLife()
	{
		return life;
	}

	public float GetPercentage()
	{
		return maxLife > 0f ? Mathf.Clamp01(life / maxLife) : 0f;
	}

	public bool IsDead()
	{
		return life <= 0f;
	}

	public float CalculteDamage(float _damage, GameObject _source, Vector3 _point, Vector3 _directionToShooter, DamageTypes _type)
	{
		if (invulnerable)
		{
			return 0f;
		}
		return _damage * damageModifier * hackDamageModifier;
	}

	/// <summary>
	/// _calculate true means the damage is raw (collisions, kill shots) and goes through
	/// CalculteDamage here; weapons pass false with damage they calculated already. A hit on a
	/// living, vulnerable module raises OnLifeChange even when it takes nothing; a dead or
	/// invulnerable one ignores it.
	/// </summary>
	public void ApplyDamage(float _damage, GameObject _killer, Transform _hitPart, Vector3 _point, Vector3 _normal, bool _calculate, DamageTypes _type)
	{
		if (invulnerable || IsDead())
		{
			return;
		}
		if (_calculate)
		{
			_damage = CalculteDamage(_damage, _killer, _point, _normal, _type);
		}
		ChangeLife(life - _damage, _killer, _hitPart, _point, _normal, _type);
	}

	/// <summary>
	/// Sets life whatever invulnerable says; raises the events when it changes.
	/// </summary>
	public void SetLife(float _life, GameObject _killer, Transform _hitPart, Vector3 _point, Vector3 _normal, DamageTypes _type)
	{
		if (Mathf.Clamp(_life, 0f, maxLife) != life)
		{
			ChangeLife(_life, _killer, _hitPart, _point, _normal, _type);
		}
	}

	public void SetLifeSilently(float _life)
	{
		life = Mathf.Clamp(_life, 0f, maxLife);
	}

	/// <summary>
	/// Sets the maximum and fills life up to it.
	/// </summary>
	public void SetMaxLife(float _max, GameObject _source)
	{
		maxLife = _max;
		SetLife(_max, _source, null, Vector3.zero, Vector3.zero, DamageTypes.NONE);
	}

	private void ChangeLife(float _life, GameObject _killer, Transform _hitPart, Vector3 _point, Vector3 _normal, DamageTypes _type)
	{
		float oldLife = life;
		life = Mathf.Clamp(_life, 0f, maxLife);
		if (OnLifeChange != null)
		{
			OnLifeChange(_killer, _hitPart, _point, _normal, oldLife, life, _type);
		}
		if (oldLife > 0f && life <= 0f && OnKill != null)
		{
			OnKill(_killer, _point, _normal);
		}
	}
}

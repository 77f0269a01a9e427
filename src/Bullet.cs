/*
 * Abstract base for projectiles fired by a Weapon. Shoot activates the object and stores the
 * source weapon, an optional target, the hit part, the contact offset, the damage and the damage
 * type. Update then calls the subclass MoveBullet each frame, and once timeAlive reaches the
 * weapon's bulletLifeTime it reports an air burst and calls DisableBullet. A collision passes the
 * hit part to Weapon.BulletCollision instead. While the target has a LifeModule, the bullet
 * listens to its life changes and raises the static OnKillerBullet event whenever its damage would
 * be enough to kill. timeAlive is cleared only by Reset.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(Rigidbody))]
public abstract class Bullet : MonoBehaviour {

	public delegate void KillerBulletHandler(Bullet _bullet);
	/// <summary>
	/// Raised from CheckIfBulletCanKill when the stored damage is at least the target's current
	/// life, either at shot time or after the target's life changes.
	/// </summary>
	public static event KillerBulletHandler OnKillerBullet;

	public delegate void KillerBulletHandlerFailed(Bullet _bullet, Collision _collision);
	/// <summary>
	/// Raised when a targeted bullet hits something other than its target; the bullet then
	/// retargets to the object it actually struck.
	/// </summary>
	public static event KillerBulletHandlerFailed OnKillerBulletFail;

	protected Transform myTransform;	//to make faster references and avoid use "transform" property because it does the GetComponent everytime it is called
	protected Rigidbody myRigidbody;
	protected Weapon sourceWeapon;
	public Transform Target {get; private set;}
	/// <summary>
	/// Offset from Target.position to the aimed contact point. GetTargetCollisionPosition adds it
	/// back on each call, so the point follows a moving target.
	/// </summary>
	protected Vector3 collPointOffset;
	protected float timeAlive;
	public float moveSpeed = 10;
	protected float damage;
	protected Transform preCalculatedHitPart;
	protected LifeModule.DamageTypes damageType;

	#region Unity functions

	protected virtual void Awake()
	{
		//I have to do this because the user can convert a prefab in this class without the rigidbody
		myTransform = transform;
		if(rigidbody == null)
		{
			gameObject.AddComponent<Rigidbody>();
			Debug.LogWarning("Bullet: " + name + " needs a RigidBody attached, one will be added automatically");
		}
		
		myRigidbody = gameObject.GetComponent<Rigidbody>();
		// Subclasses move the bullet with Translate in MoveBullet, so gravity is turned off to
		// keep the body from falling on its own.
		myRigidbody.useGravity = false;
	}
	 
	void Update ()
	{
		MoveBullet();
		
		timeAlive += Time.deltaTime;
		// The comparison is >=, so a bulletLifeTime of 0 expires on the first frame.
		if(timeAlive >= sourceWeapon.bulletLifeTime)
		{
			sourceWeapon.BulletExplodesInAir(this);				
			DisableBullet();
		}
	}

	#endregion


	#region Functions

	public virtual void Shoot(Weapon _sourceWeapon, Transform _target, Transform _hitPart, Vector3 _collPointOffset, float _damage, LifeModule.DamageTypes _damageType)
	{
		gameObject.SetActive(true);
		sourceWeapon = _sourceWeapon;
		Target = _target;
		collPointOffset = _collPointOffset;
		damage = _damage;
		damageType = _damageType;
		preCalculatedHitPart = _hitPart;

		// This subscription lets HandleOnLifeChange recheck the kill condition when other sources
		// damage the target. It is removed again in Reset, on retarget, or once the target's life
		// reaches 0.
		if(Target != null && _target.GetComponent<LifeModule>() != null)
			Target.GetComponent<LifeModule>().OnLifeChange += HandleOnLifeChange;
		
		// Checked once right away, so listeners learn at shot time whether this bullet alone will
		// kill.
		CheckIfBulletCanKill();
	}

	public virtual void Shoot(Weapon _sourceWeapon, float _damage, LifeModule.DamageTypes _damageType)
	{
		// Untargeted shot: with a null Target, the subclasses shown fly straight along their
		// forward axis and no life subscription is made.
		Shoot(_sourceWeapon, null, null, Vector3.zero, _damage, _damageType);
	}  
	  
	protected void OnCollisionEnter(Collision _collision)
	{
		Transform tCollidedObject = _collision.transform;
		// Only the first contact is used, both for the collider struck and, on retarget, for the
		// new offset.
		Transform tColliderCollided = _collision.contacts[0].otherCollider.transform;

		//this is for the collision hack
		if(Target != null && tCollidedObject != Target)
		{
			if(sourceWeapon.debugInfo)
				Debug.LogWarning("KILLER BULLET FAILED!: " + this + " OBSTACLE: " + tColliderCollided + " TARGET: " + Target);
			
			if(OnKillerBulletFail != null)
				OnKillerBulletFail(this, _collision);

			LifeModule tOldLm = Target.GetComponent<LifeModule>();
			if(tOldLm != null)
				tOldLm.OnLifeChange -= HandleOnLifeChange;

			Target = tCollidedObject;
			
			preCalculatedHitPart = tColliderCollided;
			// The offset is stored relative to the struck collider; for example, a contact at
			// (3,1,0) on a collider at (2,0,0) gives (1,1,0).
			collPointOffset = _collision.contacts[0].point - tColliderCollided.position;
			damage = -1; //it don't matters which will be it, and it will be calculated automatically based this hit element info
		}

		// A hit part chosen at shot time wins over the collider actually touched; after a retarget
		// the two are the same.
		Transform tHitPart = preCalculatedHitPart != null ? preCalculatedHitPart : tColliderCollided;
		sourceWeapon.BulletCollision(this, _collision, tHitPart);
		DisableBullet();
	}

	public Vector3 GetTargetCollisionPosition()
		{	return collPointOffset + Target.position;	}

	protected bool HasTarget()
		{	return Target != null;	}

	public virtual void Reset()
	{
		timeAlive = 0;	
		// Drops the subscription made in Shoot but leaves Target set.
		if(Target != null && Target.GetComponent<LifeModule>() != null)
			Target.GetComponent<LifeModule>().OnLifeChange -= HandleOnLifeChange;
	}

	public float GetDamage()
		{	return damage;	}

	public void HackDamage(float _newDamage)
		{	damage = _newDamage;	}

	public LifeModule.DamageTypes GetDamageType()
		{	return damageType;	}


	#endregion


	#region Special cases handle

	protected void CheckIfBulletCanKill()
	{
		if(HasTarget())
		{
			LifeModule lm = Target.GetComponent<LifeModule>();
			if(lm != null)
			{
				// Example: damage 50 against a LifeModule at 40 life raises OnKillerBullet, while
				// damage 30 does not. The -1 set on retarget fails this test for any life of 0 or
				// more.
				if(GetDamage() >= lm.GetCurrentLife())
				{
					if(OnKillerBullet != null)
						OnKillerBullet(this);
				}
			}
		}
	}

	void HandleOnLifeChange (GameObject _killer, Transform _hitPart, Vector3 _hitPoint, Vector3 _hitNormal, float _oldLife, float _newLife, LifeModule.DamageTypes _damageType)
	{
		// Ignores changes this bullet caused itself, as well as events that arrive after Target
		// was cleared.
		if(_killer == gameObject || Target == null)
			return;
		
		// Once the target's life reaches 0 the subscription is dropped; otherwise the lower life
		// may now make this bullet a killer, so the check runs again.
		if(_newLife <= 0)
		{
			LifeModule xlm = Target.GetComponent<LifeModule>();
			if(xlm != null)
				xlm.OnLifeChange -= HandleOnLifeChange;
		}
		else
			CheckIfBulletCanKill();	
	}

	#endregion


	public Weapon GetSourceWeapon()
		{	return sourceWeapon;	}

	public Transform GetTarget()
		{	return Target;	}

	#region Implementation Unity functions

	/// <summary>
	/// Called every Update; implementations move myTransform themselves.
	/// </summary>
	protected abstract void MoveBullet();
	
	/// <summary>
	/// Called both after lifetime expiry and after any collision; each implementation decides how
	/// and when the object is deactivated.
	/// </summary>
	protected abstract void DisableBullet();

	#endregion
}

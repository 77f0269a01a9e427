/*
 * Drives the combat scripts through the engine loop and checks what they visibly do: damage,
 * firing and reloading, pooled bullets, obstacles, weapon sets, aiming and turrets. The helpers
 * build one line of fire along +z from the origin: a car with a kinematic body and a LifeModule,
 * sized part colliders that carry damage modifiers, a caster, and instant or projectile weapons
 * aiming with it. Each test sets fields while objects are inactive, switches them on, then
 * advances time by Step or by single frames. It then asserts on recorded lives, magazines and
 * object states. A projectile's contact is not simulated: Arrive and Hit send OnCollisionEnter by
 * hand.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CombatTests : EngineTest
{
	/// <summary>
	/// One frame at 60 frames per second; Shoot and the single-frame steps advance by this much.
	/// </summary>
	private const float Frame = 1f / 60f;
	// Objects are made inactive (Make), so that Awake sees the fields set before the object is switched
	// on. A template that stays inactive plays the part of a prefab.

	// A kinematic body with its life, at z on the forward axis.
	private static LifeModule Car(float _z)
	{
		GameObject car = Make("Car");
		car.transform.position = new Vector3(0f, 0f, _z);
		// Kinematic keeps physics from moving the car. The body is also what Hit finds, through
		// GetComponentInParent, to name the car in a collision with one of its parts.
		car.AddComponent<Rigidbody>().isKinematic = true;
		return car.AddComponent<LifeModule>();
	}

	private static BoxCollider Part(LifeModule _car, Vector3 _local, float _size, float _modifier, HitElementInfo.HitParts _name = HitElementInfo.HitParts.BODY)
	{
		GameObject part = Make(_name.ToString());
		part.transform.parent = _car.transform;
		part.transform.position = _car.transform.position + _local;
		// The part is on itself, but it stays inactive in the hierarchy until the test switches
		// its car on, so its components are set below before they wake.
		part.SetActive(true);
		BoxCollider box = part.AddComponent<BoxCollider>();
		// A cube of side _size centred on the part; a part of size 2 on a car at z 20 spans z 19
		// to 21.
		box.size = Vector3.one * _size;
		HitElementInfo info = part.AddComponent<HitElementInfo>();
		info.elementName = _name;
		info.damageModifier = _modifier;
		return box;
	}

	// Casts along +z from the origin, past the bullets.
	private static T Caster<T>() where T : WeaponTargetCaster
	{
		T caster = Make("Caster").AddComponent<T>();
		// ~ inverts the one-layer mask, giving every layer except PlayerBullet, the layer Launcher
		// puts its bullets on.
		caster.castMask = ~LayerMask.GetMask("PlayerBullet");
		return caster;
	}

	private static Weapon Launcher(WeaponTargetCaster _caster, float _lifeTime)
	{
		// Gun returns the weapon still inactive, so the projectile settings below are in place
		// before the last step switches it on.
		Weapon weapon = Gun(Make("Launcher"), _caster);
		weapon.instant = false;
		// The bullet's own object stays inactive and serves as the prefab whose pool the tests
		// inspect. At 40 units per second a bullet covers 16 units in 0.4 s.
		weapon.bullet = Make("Bullet").AddComponent<ProjectileBullet>();
		weapon.bullet.moveSpeed = 40f;
		weapon.bulletsLayer = "PlayerBullet";
		weapon.bulletLifeTime = _lifeTime;
		weapon.gameObject.SetActive(true);
		return weapon;
	}

	// An instant weapon aiming where its caster does, with its muzzle at the origin.
	private static Weapon Gun(GameObject _go, WeaponTargetCaster _caster, float _damage = 10f, int _magazine = 10)
	{
		Weapon weapon = _go.AddComponent<Weapon>();
		weapon.targetCaster = _caster;
		weapon.shootPoint = Make("ShootPoint").transform;
		weapon.shootPoint.parent = _go.transform;
		weapon.shootPoint.gameObject.SetActive(true);
		weapon.shootParticles = Make("Muzzle").AddComponent<ParticleSystem>();
		weapon.hitFxContainer = Make("HitFx").AddComponent<HitFXContainer>();
		weapon.weaponDamage = _damage;
		weapon.damageType = LifeModule.DamageTypes.NORMAL;
		weapon.magazineCapacity = _magazine;
		weapon.reloadTime = 1f;
		weapon.instant = true;
		weapon.goToCollisionPoint = true;
		weapon.applyDamageModifiers = true;
		// Returned inactive, so callers can still change fields such as singleShoot or fireRate
		// before switching it on.
		return weapon;
	}

	private static List<float> Lives(LifeModule _life)
	{
		List<float> lives = new List<float>();
		// Keeps only the new life of each change, in order; a first 10-point hit on a part with
		// modifier 1 adds 90.
		_life.OnLifeChange += (killer, part, point, normal, oldLife, newLife, type) => lives.Add(newLife);
		return lives;
	}

	private static void Shoot(Weapon _weapon)
	{
		// The press is acted on during the frame that follows. Tests expect an instant weapon's
		// damage to be applied by the time Shoot returns.
		_weapon.PressTrigger();
		EngineLoop.Step(Frame);
	}

	// Steps until the bullet reaches its aim point, then sends it the contact the physics engine
	// would.
	private static void Arrive(Bullet _bullet, Collider _part)
	{
		// Capped at 300 frames, five seconds, so a bullet that never comes within one unit of its
		// target collision position cannot hang the test; the contact is sent either way.
		for (int i = 0; i < 300 && Vector3.Distance(_bullet.transform.position, _bullet.GetTargetCollisionPosition()) > 1f; i++)
		{
			EngineLoop.Step(Frame);
		}
		Hit(_bullet, _part);
	}

	// The contact with a part, reported with the part's body.
	private static void Hit(Bullet _bullet, Collider _part)
	{
		// The normal points back along the bullet's flight, as a surface struck head-on would
		// report.
		ContactPoint contact = new ContactPoint { point = _bullet.transform.position, normal = -_bullet.transform.forward, otherCollider = _part };
		// The collision's transform is the part's nearest owner with a Rigidbody, the car, not the
		// part. The struck part appears only as the contact's otherCollider.
		_bullet.SendMessage("OnCollisionEnter", new Collision { transform = _part.GetComponentInParent<Rigidbody>().transform, contacts = new[] { contact } });
	}

	[Fact]
	public void AnAimedWeaponEmptiesItsMagazineIntoThePartHitReloadsAndKills()
	{
		LifeModule car = Car(20f);
		// Engine modifier 2 with a 10-damage gun costs 20 a hit, so life falls from 100 to 0 in
		// five hits.
		BoxCollider engine = Part(car, Vector3.zero, 2f, 2f, HitElementInfo.HitParts.ENGINE);
		AimingIA aimer = Caster<AimingIA>();
		// A 5 s burst outlasts the 1.55 s the test runs, so the aimer's trigger stays pressed
		// throughout.
		aimer.burstTime = 5f;
		GameObject gun = Make("Gun");
		Weapon weapon = Gun(gun, null, 10f, 3);
		weapon.singleShoot = false;
		// With singleShoot off and fireRate 0.1, the held trigger keeps firing: three rounds, then
		// the 1 s reload from Gun.
		weapon.fireRate = 0.1f;
		AimingTest test = Make("AimingTest").AddComponent<AimingTest>();
		test.aimingIa = aimer;
		test.target = engine.transform;
		test.weapon = weapon;
		test.shootPoint = weapon.shootPoint;
		foreach (Component c in new Component[] { car, aimer, weapon, test })
		{
			c.gameObject.SetActive(true);
		}
		List<Transform> parts = new List<Transform>();
		List<float> lives = new List<float>();
		car.OnLifeChange += (killer, part, point, normal, oldLife, newLife, type) => { parts.Add(part); lives.Add(newLife); };
		List<GameObject> killers = new List<GameObject>();
		car.OnKill += (killer, point, normal) => killers.Add(killer);
		int reloading = 0, reloaded = 0;
		weapon.OnReloading += time => reloading++;
		weapon.OnReloaded += () => reloaded++;

		// The first shot lands within 0.05 s, leaving 2 of the 3 rounds.
		Step(0.05f);
		Assert.Equal(new[] { 80f }, lives);
		Assert.Equal(2, weapon.GetCurrentMagzine());
		// By 0.55 s three hits have emptied the magazine and one reload has begun.
		Step(0.5f);
		Assert.Equal(new[] { 80f, 60f, 40f }, lives);
		Assert.True(weapon.IsReloading());
		Assert.Equal(1, reloading);
		// The reload ends and two of the three refilled rounds take life from 40 to 0. The kill is
		// credited to the gun's object, and every hit struck the engine.
		Step(1f);
		Assert.Equal(new[] { 80f, 60f, 40f, 20f, 0f }, lives);
		Assert.Equal(1, reloaded);
		Assert.Equal(new[] { gun }, killers);
		Assert.All(parts, part => Assert.Same(engine.transform, part));
	}

	[Fact]
	public void BulletsAndGrenadesFlyFromThePoolAndDamageOnArrival()
	{
		new GameObject("Camera", typeof(Camera)) { tag = "MainCamera" }.transform.position = Vector3.up * 100f;
		LifeModule car = Car(20f);
		BoxCollider body = Part(car, Vector3.zero, 2f, 1f);
		car.gameObject.SetActive(true);
		WeaponTargetCaster caster = Caster<WeaponTargetCaster>();
		caster.gameObject.SetActive(true);
		List<float> lives = Lives(car);

		Granade granade = Make("Grenade").AddComponent<Granade>();
		granade.missileRenderer = granade.gameObject.AddComponent<MeshRenderer>();
		granade.smokeTrailPrefab = Make("Smoke");
		// Keys give 0 at both ends and 1 halfway, an arc over the flight.
		granade.granadeParabola = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
		granade.maxY = 2f;
		granade.moveSpeed = 40f;
		Weapon grenadeLauncher = Launcher(caster, 1f);
		// The launcher is built with a ProjectileBullet and then given the grenade instead, so
		// both weapons share the caster and the 1 s lifetime.
		grenadeLauncher.bullet = granade;
		// Two shots from each weapon make four hits of 10, giving lives 90, 80, 70 and 60.
		foreach (Weapon weapon in new[] { Launcher(caster, 1f), grenadeLauncher })
		{
			for (int shot = 0; shot < 2; shot++)
			{
				float life = car.GetCurrentLife();
				Shoot(weapon);
				Bullet flying = weapon.LastShot;
				// At 40 units per second the bullet is about 4 to 5 units out, well short of the
				// body at z 19, so no damage yet.
				Step(0.1f);
				Assert.True(flying.transform.position.z > 1f);
				Assert.Equal(life, car.GetCurrentLife());
				Arrive(flying, body);
				Assert.Equal(life - 10f, car.GetCurrentLife());
				// 1.2 s outlasts the 1 s lifetime, so the bullet is inactive again. A single
				// pooled element on every pass means later shots reuse it instead of copying the
				// prefab again.
				Step(1.2f);
				Assert.False(flying.gameObject.activeSelf);
				Assert.Single(PoolManager.Instance.GetPool(weapon.bullet.gameObject).pooledElements);
			}
		}
		Assert.Equal(new[] { 90f, 80f, 70f, 60f }, lives);
	}

	[Fact]
	public void ADestructibleObstacleBreaksWhenShot()
	{
		GameObject barrel = Make("Barrel");
		barrel.transform.position = new Vector3(0f, 0f, 10f);
		barrel.AddComponent<BoxCollider>();
		barrel.AddComponent<Rigidbody>();
		// Life 30 against 20 per shot: the first shot leaves 10 and the second breaks the barrel.
		barrel.AddComponent<LifeModule>().maxLife = 30f;
		DynamicDestroyableObstacle obstacle = barrel.AddComponent<DynamicDestroyableObstacle>();
		obstacle.isBreakable = true;
		obstacle.rendererToHide = barrel.AddComponent<MeshRenderer>();
		obstacle.objetToShow = Make("Pieces");
		obstacle.objetToShow.transform.parent = barrel.transform;
		obstacle.objetToShow.transform.position = barrel.transform.position;
		obstacle.objetToShow.SetActive(true);
		obstacle.positionToSpawnParticles = barrel.transform;
		barrel.SetActive(true);
		WeaponTargetCaster caster = Caster<WeaponTargetCaster>();
		caster.gameObject.SetActive(true);
		Weapon weapon = Gun(Make("Gun"), caster, 20f);
		weapon.gameObject.SetActive(true);
		// The pieces were switched on above; after the first steps the obstacle is expected to
		// have hidden them until it breaks.
		Step(0.1f);
		Assert.False(obstacle.objetToShow.activeSelf);

		Shoot(weapon);
		Assert.True(obstacle.rendererToHide.enabled);
		Step(0.1f);
		Shoot(weapon);
		Assert.False(obstacle.rendererToHide.enabled);
		Assert.False(barrel.GetComponent<Collider>().enabled);
		Assert.True(obstacle.objetToShow.activeSelf);
	}

	[Fact]
	public void AWeaponCollectionBuildsTheCarsWeaponsAndFiresAGroupTogether()
	{
		LifeModule target = Car(20f);
		Part(target, Vector3.zero, 2f, 1f);
		target.gameObject.SetActive(true);
		List<float> lives = Lives(target);
		WeaponTargetCaster caster = Caster<WeaponTargetCaster>();
		caster.gameObject.SetActive(true);
		GameObject mainPrefab = Make("MachineGun");
		// Main guns deal 5 each from a 10-round magazine and fire while held; the cannon deals 50
		// with a single round.
		Gun(mainPrefab, null, 5f).singleShoot = false;
		WeaponTraces traces = mainPrefab.AddComponent<WeaponTraces>();
		traces.tracePrefab = Make("Trace");
		ShootLights lights = mainPrefab.AddComponent<ShootLights>();
		lights.lightPrefab = Make("Light");
		GameObject secondaryPrefab = Make("Cannon");
		Gun(secondaryPrefab, null, 50f, 1);

		GameObject car = Make("Player");
		WeaponCollection weapons = car.AddComponent<WeaponCollection>();
		// For each anchor, makes a mount and a muzzle as direct children of the car, named after
		// the anchor. Make leaves both inactive until the loop below switches the car's children
		// on.
		WeaponCollection.WeaponsDefinition[] Define(Weapon _prefab, params string[] _anchors)
		{
			return _anchors.Select(anchor =>
			{
				Transform mount = Make(anchor).transform;
				mount.parent = car.transform;
				Transform muzzle = Make(anchor + "Muzzle").transform;
				muzzle.parent = car.transform;
				return new WeaponCollection.WeaponsDefinition { weaponPrefab = _prefab, anchor = mount, shootPoint = muzzle };
			}).ToArray();
		}
		weapons.mainWeaponsDefinition = Define(mainPrefab.GetComponent<Weapon>(), "Left", "Right");
		weapons.secondaryWeaponsDefinition = Define(secondaryPrefab.GetComponent<Weapon>(), "Roof");
		// A definition with no prefab only supplies the Bonnet mount and muzzle for the dummy
		// weapon.
		WeaponCollection.WeaponsDefinition dummy = Define(null, "Bonnet")[0];
		weapons.dummyWeaponsDefinition = new[] { new WeaponCollection.DummyWeaponsDefinition { anchor = dummy.anchor, shootPoint = dummy.shootPoint } };
		car.SetActive(true);
		// Enumerating the car's transform goes over a copy of its child list: here four mounts and
		// four muzzles.
		foreach (Transform child in car.transform)
		{
			child.gameObject.SetActive(true);
		}
		weapons.Initialize(caster, caster, "Player", "PlayerBullet");
		Step(0.1f);

		// Both main guns fire in one frame. Their 5 each takes the target from 100 to 95, then to
		// 90, and each magazine drops to 9. The copies are named after their anchors.
		weapons.ToggleMainWeapons(true);
		EngineLoop.Step(Frame);
		Assert.Equal(new[] { 95f, 90f }, lives);
		Assert.Equal(new[] { "Left", "Right" }, weapons.MainWeapons.Select(w => w.name));
		Assert.Equal(new[] { 9, 9 }, weapons.MainWeapons.Select(w => w.GetCurrentMagzine()));
		// true includes inactive children, so the dummy's muzzle flash is found whether or not its
		// object is on.
		ParticleSystem dummyFlash = dummy.shootPoint.GetComponentInChildren<ParticleSystem>(true);
		Assert.True(dummyFlash.isPlaying);
		// Where is lazy, so the query runs again at each use and sees the traces' state at that
		// moment.
		IEnumerable<Poolable> shownTraces = PoolManager.Instance.GetPool(traces.tracePrefab).pooledElements.Where(t => t.gameObject.activeSelf);
		Assert.Equal(2, shownTraces.Count());
		Assert.All(weapons.MainWeapons, w => Assert.True(w.shootPoint.Find("Light(Clone)").gameObject.activeSelf));

		weapons.ToggleMainWeapons(false);
		// The cannon's one round of 50 takes the target from 90 to 40 and leaves it not ready.
		weapons.ToggleSecondaryWeapon(true);
		EngineLoop.Step(Frame);
		Assert.Equal(40f, target.GetCurrentLife());
		Assert.Equal(1, weapons.SecondaryWeapons[0].GetTotalShots());
		Assert.False(weapons.AreSecondaryWeaponsReady());
		// After 0.5 s with the main guns off, their magazines are unchanged, the dummy flash has
		// stopped, and the traces and lights are hidden again.
		Step(0.5f);
		Assert.Equal(new[] { 9, 9 }, weapons.MainWeapons.Select(w => w.GetCurrentMagzine()));
		Assert.False(dummyFlash.isPlaying);
		Assert.Empty(shownTraces);
		Assert.All(weapons.MainWeapons, w => Assert.False(w.shootPoint.Find("Light(Clone)").gameObject.activeSelf));
	}

	[Fact]
	public void DamageIsTheWeaponsTimesTheTargetsTimesTheWeakestPartJustBehindTheHit()
	{
		LifeModule car = Car(20f);
		car.damageModifier = 0.5f;
		// The body spans z 18 to 22, so the ray along +z strikes its face at z 18. The pilot part
		// spans 18.25 to 18.75, the NONE part 18.2 to 18.8 and the fuel tank 19.75 to 20.25.
		Part(car, Vector3.zero, 4f, 1f);
		Part(car, new Vector3(0f, 0f, -1.5f), 0.5f, 3f, HitElementInfo.HitParts.PILOT);
		Part(car, new Vector3(0f, 0f, -1.5f), 0.6f, 10f, HitElementInfo.HitParts.NONE);
		Part(car, Vector3.zero, 0.5f, 20f, HitElementInfo.HitParts.FUEL_TANK);
		car.gameObject.SetActive(true);
		List<float> lives = Lives(car);
		WeaponTargetCaster caster = Caster<WeaponTargetCaster>();
		caster.gameObject.SetActive(true);
		Weapon weapon = Gun(Make("Gun"), caster);
		weapon.gameObject.SetActive(true);

		Shoot(weapon);
		// 85 is 100 less 10 × 0.5 × 3. The pilot's modifier is used, not the overlapping NONE
		// part's 10 nor the deeper fuel tank's 20.
		Assert.Equal(new[] { 85f }, lives);
		// The invulnerable car takes the second shot with no life change.
		car.invulnerable = true;
		Step(0.1f);
		Shoot(weapon);
		Assert.Equal(new[] { 85f }, lives);
		// Of the two shots only the first counts as a hit and as damage, giving accuracy 0.5 and
		// damage done 15.
		Assert.Equal(0.5f, weapon.GetAccuracy());
		Assert.Equal(15f, weapon.GetDamageDone());
	}

	[Fact]
	public void AnEmptyWeaponRefusesTheTriggerUntilItsReloadTimeHasPassed()
	{
		WeaponTargetCaster caster = Caster<WeaponTargetCaster>();
		caster.gameObject.SetActive(true);
		// Two rounds, with the 1 s reload that Gun sets.
		Weapon weapon = Gun(Make("Gun"), caster, 10f, 2);
		weapon.gameObject.SetActive(true);
		Shoot(weapon);
		Step(0.1f);
		Shoot(weapon);
		Assert.True(weapon.IsReloading());

		// Pressed during the reload: after 0.9 s no shot has gone off and the magazine is still
		// empty.
		weapon.PressTrigger();
		Step(0.9f);
		Assert.Equal(0, weapon.GetCurrentMagzine());
		Assert.Equal(2f, weapon.GetTotalShots());
		// 0.15 s more passes the 1 s reload, which refills the magazine to 2.
		Step(0.15f);
		Assert.False(weapon.IsReloading());
		Assert.Equal(2, weapon.GetCurrentMagzine());
		// A forced reload empties the magazine at once, without a step.
		weapon.ForceReloading();
		Assert.Equal(0, weapon.GetCurrentMagzine());
		Assert.True(weapon.IsReloading());
	}

	[Fact]
	public void ABulletWithNothingInSightFliesItsWholeLifetimeEachTimeItIsReused()
	{
		WeaponTargetCaster caster = Caster<WeaponTargetCaster>();
		caster.gameObject.SetActive(true);
		Weapon weapon = Launcher(caster, 0.5f);
		for (int shot = 0; shot < 2; shot++)
		{
			Shoot(weapon);
			// At 40 units per second the bullet passes z 15 within 0.4 s, inside its 0.5 s
			// lifetime; 0.2 s more ends it.
			Step(0.4f);
			Assert.True(weapon.LastShot.gameObject.activeSelf);
			Assert.True(weapon.LastShot.transform.position.z > 15f);
			Step(0.2f);
			Assert.False(weapon.LastShot.gameObject.activeSelf);
		}
		// One element after two shots: the second shot reused the first bullet.
		Assert.Single(PoolManager.Instance.GetPool(weapon.bullet.gameObject).pooledElements);
	}

	[Fact]
	public void AKillerBulletThatStrikesSomethingElseFirstDamagesThatInstead()
	{
		LifeModule car = Car(20f);
		Part(car, Vector3.zero, 2f, 1f);
		car.gameObject.SetActive(true);
		// Life 10 is set without a change event. With preCalculateDamage, the 10-damage shot is
		// known to kill when fired.
		car.SetLifeSilently(10f);
		WeaponTargetCaster caster = Caster<WeaponTargetCaster>();
		caster.gameObject.SetActive(true);
		Weapon weapon = Launcher(caster, 2f);
		weapon.preCalculateDamage = true;
		List<Bullet> killers = new List<Bullet>(), failed = new List<Bullet>();
		Bullet.KillerBulletHandler killer = b => killers.Add(b);
		Bullet.KillerBulletHandlerFailed fail = (b, c) => failed.Add(b);
		Bullet.OnKillerBullet += killer;
		Bullet.OnKillerBulletFail += fail;

		Shoot(weapon);
		// The shot is reported as a killer bullet on firing, before it lands.
		Assert.Equal(new[] { weapon.LastShot }, killers);
		// A wall at z 10, between the gun and the car, made after the shot was aimed; its part has
		// modifier 2.
		LifeModule wall = Car(10f);
		BoxCollider brick = Part(wall, Vector3.zero, 2f, 2f);
		wall.gameObject.SetActive(true);
		Step(0.1f);
		Hit(weapon.LastShot, brick);
		// Static events outlive the test, so the handlers are removed before any assert can fail.
		Bullet.OnKillerBullet -= killer;
		Bullet.OnKillerBulletFail -= fail;
		// The same bullet is reported as failed. The wall loses 20 and the car keeps its 10.
		Assert.Equal(killers, failed);
		Assert.Equal(80f, wall.GetCurrentLife());
		Assert.Equal(10f, car.GetCurrentLife());
	}

	[Fact]
	public void AnObstacleThatCannotBreakIsPushedByTheShotAndKeepsItsLife()
	{
		GameObject box = Make("Crate");
		box.transform.position = new Vector3(0f, 0f, 10f);
		box.AddComponent<BoxCollider>();
		Rigidbody body = box.AddComponent<Rigidbody>();
		body.useGravity = false;
		LifeModule life = box.AddComponent<LifeModule>();
		box.AddComponent<DynamicObstacle>();
		box.SetActive(true);
		WeaponTargetCaster caster = Caster<WeaponTargetCaster>();
		caster.gameObject.SetActive(true);
		Weapon weapon = Gun(Make("Gun"), caster, 50f);
		weapon.gameObject.SetActive(true);
		Step(0.1f);
		Shoot(weapon);
		Assert.Equal(100f, life.GetCurrentLife());
		// A 50-damage shot leaves the default life of 100 untouched and gives the body a velocity
		// along the shot, toward +z.
		Assert.Equal(new Vector3(0f, 0f, 10f), body.velocity);
	}

	[Fact]
	public void TheAimerFiresInBurstsWhileOnAndItsHitsOpenTheSpreadItManages()
	{
		LifeModule car = Car(20f);
		BoxCollider body = Part(car, Vector3.zero, 2f, 1f);
		car.gameObject.SetActive(true);
		AimingIA aimer = Caster<AimingIA>();
		// Trigger held 0.5 s, then released 0.5 s, repeating.
		aimer.burstTime = 0.5f;
		aimer.pauseTime = 0.5f;
		aimer.precissionRecovery = 0.5f;
		Weapon weapon = Gun(Make("Gun"), aimer);
		weapon.manageSpreadManually = true;
		weapon.maxSpread = 2f;
		aimer.Initialize(body, new[] { weapon });
		aimer.gameObject.SetActive(true);

		// After one frame the aimer holds the trigger and aims at a point inside the body it was
		// given.
		EngineLoop.Step(Frame);
		Assert.True(aimer.IsTriggerPressed());
		Assert.True(body.bounds.Contains(aimer.GetCurrentAimingPoint()));
		Assert.Same(body, aimer.GetRaycastHit().collider);
		Step(0.5f);
		Assert.True(aimer.IsTriggerReleased());
		Step(0.5f);
		Assert.True(aimer.IsTriggerPressed());
		// Toggling off, or disabling the component, releases the trigger at once.
		aimer.Toggle(false);
		Assert.True(aimer.IsTriggerReleased());
		aimer.Toggle(true);
		aimer.enabled = false;
		Assert.True(aimer.IsTriggerReleased());

		aimer.enabled = true;
		// Losing precision 1 opens the spread to maxSpread 2, less one frame's recovery. After 1 s
		// it is near 1, a recovery of about 0.5 per second.
		aimer.LoosePrecission(1f);
		EngineLoop.Step(Frame);
		Assert.InRange(weapon.GetCurrentSpread(), 1.95f, 2f);
		Step(1f);
		Assert.InRange(weapon.GetCurrentSpread(), 0.95f, 1.05f);
	}

	[Fact]
	public void TurretsTurnTheirMountsTowardTheAimingPointWithinTheirLimits()
	{
		GameObject car = Make("Car");
		WeaponCollection weapons = car.AddComponent<WeaponCollection>();
		SimpleTurret turret = car.AddComponent<SimpleTurret>();
		turret.turretBase = Make("Base").transform;
		turret.turretBase.parent = car.transform;
		turret.cannon = Make("Cannon").transform;
		turret.cannon.parent = turret.turretBase;
		turret.baseRotationSpeed = 90f;
		turret.maxHorizontalAngle = 60f;
		turret.minHorizontalAngle = -60f;
		weapons.mainWeaponsTurrets = new[] { turret };
		car.SetActive(true);

		// The point lies 45° right of forward at a horizontal distance of 14.142136, and just as
		// far below, so it needs 45° of yaw and 45° of downward pitch.
		weapons.SetAimingPoint(new Vector3(10f, -14.142136f, 10f));
		// At 90° per second the base turns 22.5° in 0.25 s. It has reached 45° by the 0.75 s
		// check, when the turret is idle.
		Step(0.25f);
		Assert.Equal(22.5f, turret.turretBase.localEulerAngles.y, 1);
		Assert.False(turret.IsIdle());
		Step(0.5f);
		Assert.Equal(45f, turret.turretBase.localEulerAngles.y, 1);
		Assert.Equal(45f, turret.cannon.localEulerAngles.x, 1);
		Assert.True(turret.IsIdle());
		// This point is at −135°, past the −60° limit, so the base stops at −60°, which reads back
		// as 300°.
		weapons.SetAimingPoint(new Vector3(-10f, 0f, -10f));
		Step(2f);
		Assert.Equal(300f, turret.turretBase.localEulerAngles.y, 1);
		// With turrets off, the new aim is ignored and the base stays at 300°.
		weapons.ToggleTurrets(false);
		weapons.SetAimingPoint(new Vector3(0f, 0f, 10f));
		Step(1f);
		Assert.Equal(300f, turret.turretBase.localEulerAngles.y, 1);
	}

	[Fact]
	public void ACasterTurnedAsideSpreadsItsRaysAcrossItsOwnAim()
	{
		WeaponTargetCaster caster = Caster<WeaponTargetCaster>();
		caster.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		caster.gameObject.SetActive(true);
		// A 90° yaw turns the caster's forward to world right and its right to world back. The
		// expectation puts the first value, 0.2, on the caster's up and the second, 0.5, on its
		// right, with forward unscaled.
		Vector3 direction = caster.GetRaycastDirection(new Vector2(0.2f, 0.5f));
		Assert.True((direction - (Vector3.right + Vector3.up * 0.2f + Vector3.back * 0.5f)).magnitude < 1e-4f);
	}
}

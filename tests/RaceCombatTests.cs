/*
 * Plays race scenes from RaceScene on the RaceTest fixture and checks combat: the player's guns,
 * rockets and copilot, the enemy's fire, kills in bullet time, power-ups, the HUD and the camera's
 * states. Race builds a scene, fills in the combat values the fixture leaves empty, runs an
 * optional setup callback and wakes the scene. Tests then launch it, switch game modes and press
 * HUD buttons by message. Fly steps 60 Hz frames and delivers hits to bullets near their aim
 * point. Outcomes are read from life, scores, time scale and the mode, car and camera state
 * machines.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using IxvoZo;
using UnityEngine;
using Xunit;

// Combat, power-ups, bullet time, the HUD and the camera in the race, on the race fixture.
public class RaceCombatTests : RaceTest
{
	/// <summary>
	/// The scene of the running test. Race sets it, and Score and the tests read it.
	/// </summary>
	private RaceScene race;

	/// <summary>
	/// Every test starts the game and selects the first campaign before it builds its race.
	/// </summary>
	public RaceCombatTests()
	{
		RaceScene.StartGame();
		Blackboard.campaignManager.SelectCampaign(Blackboard.campaignManager.campaigns[0]);
	}

	private static DRHud Hud
	{
		get { return DRHud.Instance; }
	}

	// A mission's race (the first's by default), the player with the gunner as copilot, and the
	// scene's values for combat that the fixture leaves unset: the enemy's aimers see the player's
	// car and the floor, bullet time has its bullet for the guns, the power-ups their screen
	// materials and the screen effect they swap them into, and the camera its bloom.
	private RaceScene Race(Action<RaceScene> _setUp = null, int _mission = 0)
	{
		// Set on the mission's race data before Build, so the scene is built with copilot 1.
		Blackboard.campaignManager.GetRace(RaceType.SeasonMission, _mission).playerCopilot = 1;
		race = RaceScene.Build();
		// The intro is cut to 1 s, 0.5 of it on the enemy. The camera test steps 0.6 s in to catch
		// the enemy shot.
		race.camera.introState.introTime = 1f;
		race.camera.introState.enemyTime = 0.5f;
		// Passing true includes inactive aimers.
		foreach (AimingIA aimer in race.initializer.GetComponentsInChildren<AimingIA>(true))
		{
			aimer.castMask = LayerMask.GetMask("Player", "Floor");
		}
		// The bullet template is left inactive, so FindObjectsOfType in Fly, which skips inactive
		// objects, never handles it as a flying bullet.
		GameObject bullet = race.Add("KillBullet");
		bullet.SetActive(false);
		bullet.AddComponent<SphereCollider>();
		bullet.AddComponent<Rigidbody>();
		race.mode.bulletTimeState.bulletForNormalWeapons = bullet.AddComponent<ProjectileBullet>();
		race.mode.bulletTimeState.bulletForNormalWeapons.moveSpeed = 60f;
		// A material without a shader is enough here, since the power-up test compares materials
		// by reference.
		race.Add("ScreenResolution").AddComponent<ScreenResolutionChanger>().renderMaterial = new Material((Shader)null);
		foreach (PowerUps powerUp in race.root.GetComponentsInChildren<PowerUps>(true))
		{
			// GetFields returns only public fields. Every public Material field of every power-up
			// gets its own new material, so a swap shows up as a change of reference.
			foreach (FieldInfo field in powerUp.GetType().GetFields())
			{
				if (field.FieldType == typeof(Material))
				{
					field.SetValue(powerUp, new Material((Shader)null));
				}
			}
		}
		race.camera.gameObject.AddComponent<FastBloom>();
		// The callback runs before Wake, so changes such as power-up durations are in place when
		// the scene's components start.
		if (_setUp != null)
		{
			_setUp(race);
		}
		return race.Wake();
	}

	// A finger on a HUD button, or off it.
	private static void Press(Component _button, bool _down = true)
	{
		_button.SendMessage("OnPress", _down);
	}

	/// <summary>
	/// Press, Fly for the given time, then release.
	/// </summary>
	private static void Hold(Component _button, float _seconds)
	{
		Press(_button);
		Fly(_seconds);
		Press(_button, false);
	}

	// Steps, and each bullet that reaches its aim point gets the contact that the physics engine
	// would send.
	private static void Fly(float _seconds)
	{
		// The 1e-4 margin absorbs float accumulation: adding 1/60 sixty times can land just under
		// 1, which without the margin would run a 61st frame.
		for (float t = 0f; t < _seconds - 1e-4f; t += 1f / 60f)
		{
			EngineLoop.Step(1f / 60f);
			foreach (Bullet bullet in UnityEngine.Object.FindObjectsOfType<Bullet>())
			{
				// Only enabled bullets with a target and within 1 unit of their collision position
				// are hit. The contact's normal points back along the flight, and its collider is
				// the target's.
				if (bullet.enabled && bullet.Target != null && Vector3.Distance(bullet.transform.position, bullet.GetTargetCollisionPosition()) < 1f)
				{
					ContactPoint contact = new ContactPoint { point = bullet.transform.position, normal = -bullet.transform.forward, otherCollider = bullet.Target.GetComponent<Collider>() };
					bullet.SendMessage("OnCollisionEnter", new Collision { transform = bullet.Target, contacts = new[] { contact } });
				}
			}
		}
	}

	// The copilot's animation reaches its aiming pose, which the engine's animator would play.
	private static void Aims(VehicleFSM _car)
	{
		_car.Copilot.GetComponent<Animator>().Play("Base Layer.Aiming");
		EngineLoop.Step(1f / 60f);
	}

	/// <summary>
	/// The current value of one score type in the mode's score system.
	/// </summary>
	private float Score(ScoreTypes _type)
	{
		return race.mode.ScoreSystem.GetScore(_type).Value;
	}

	[Fact]
	public void ThePlayerShootsTheGunsAndAMissileAndDefendsWithTheCopilotUntilTheEnemyKillsHim()
	{
		Race();
		race.Launch();
		race.Mode(GameModeTypes.ATTACK);
		Hold(Hud.mainAttackButtonSp, 3f);
		// The enemy starts at 150 life. Three seconds of gunfire leave it between 100 and 140, and
		// the whole loss is scored as normal damage.
		float enemyLife = race.enemy.LifeModule.GetCurrentLife();
		Assert.InRange(enemyLife, 100f, 140f);
		Assert.Equal(150f - enemyLife, Score(ScoreTypes.NORMAL_DAMAGE));

		// The rockets, reloaded since the start: held, the sight closes in slow motion; released,
		// they fire a missile at the car.
		Press(Hud.secondaryButtonAttack);
		Fly(0.5f);
		Assert.Same(race.player.playerAimingState, race.player.Fsm.GetCurrentState());
		// Time eases down while the rockets aim: 0.8 to 0.95 after 0.5 s, 0.5 after 3 s, and back
		// to 1 after release.
		Assert.InRange(Time.timeScale, 0.8f, 0.95f);
		Fly(2.5f);
		Assert.Equal(0.5f, Time.timeScale);
		Press(Hud.secondaryButtonAttack, false);
		Fly(0.1f);
		Assert.Same(race.player.attackingState, race.player.Fsm.GetCurrentState());
		Assert.Equal(1f, Time.timeScale);
		Missile missile = (Missile)race.player.Weapons.SecondaryWeapons[0].LastShot;
		Assert.Same(race.enemy.CarTransform, missile.Target);
		Fly(0.5f);
		// The missile takes 20 life and scores 20 as heavy damage.
		Assert.Equal(enemyLife - 20f, race.enemy.LifeModule.GetCurrentLife());
		Assert.Equal(20f, Score(ScoreTypes.HEAVY_DAMAGE));

		// In defence the copilot fires once it has its weapon up, while the enemy opens fire.
		race.Mode(GameModeTypes.DEFENSE);
		Aims(race.player);
		Hold(Hud.mainAttackButtonSp, 2f);
		Assert.True(race.enemy.LifeModule.GetCurrentLife() < enemyLife - 20f);
		Assert.True(race.player.Copilot.weaponCollection.MainWeapons[0].GetTotalShots() > 0f);
		// The loop allows up to 10 s for the enemy's fire to kill the player. The race then ends
		// lost, with one loss and no win, the death camera, and an empty life bar.
		for (int i = 0; i < 20 && !race.player.LifeModule.IsDead(); i++)
		{
			Fly(0.5f);
		}
		Assert.Same(race.mode.raceEndState, race.mode.Fsm.GetCurrentState());
		Assert.Equal(new[] { 0, 1 }, new[] { Blackboard.saveGame.racesWon, Blackboard.saveGame.racesLost });
		Assert.Same(race.camera.deathState, race.camera.Fsm.GetCurrentState());
		Assert.Equal(0f, Hud.transform.Find("LeftPanel/LifeBar").GetComponent<UISprite>().width);
		// The copilot is thrown from the wreck.
		Assert.False(race.player.Copilot.gameObject.activeSelf);
		Assert.True(GameObject.Find("Player Ragdoll").activeSelf);
	}

	[Fact]
	public void ALethalShotTurnsIntoTheKillCameraAndTheKillingBulletEndsTheRaceWon()
	{
		Race();
		race.Launch();
		race.Mode(GameModeTypes.ATTACK);
		// A charge has left the enemy one hit of life.
		race.enemy.LifeModule.ApplyDamage(148f, race.player.CarTransform.gameObject, race.enemy.CarTransform, Vector3.zero, Vector3.up, false, LifeModule.DamageTypes.COLLISION);
		Press(Hud.mainAttackButtonSp);
		RaceScene.Until(() => race.mode.Fsm.GetCurrentState() == race.mode.bulletTimeState);
		Assert.Equal(2f, race.enemy.LifeModule.GetCurrentLife());
		Assert.True(race.enemy.LifeModule.invulnerable);
		Assert.Equal(new FSM.FSMState[] { race.player.bulletTimeState, race.enemy.bulletTimeState }, new[] { race.player.Fsm.GetCurrentState(), race.enemy.Fsm.GetCurrentState() });
		Assert.Equal("BulletTimeState", race.camera.Fsm.GetCurrentState().GetType().Name);
		// Time runs at 0.2 in bullet time, and the guns switch to the scene's KillBullet template.
		Assert.Equal(0.2f, Time.timeScale);
		Weapon gun = race.player.Weapons.MainWeapons[0];
		Assert.Same(race.mode.bulletTimeState.bulletForNormalWeapons, gun.bullet);

		// The guns fire that bullet in slow motion until one is made the killer, and the camera
		// rides along behind it.
		GameObject killer = null;
		float cameraToKiller = 0f;
		race.enemy.LifeModule.OnKill += (_killer, _point, _normal) =>
		{
			killer = _killer;
			cameraToKiller = Vector3.Distance(race.camera.transform.position, _killer.transform.position);
		};
		// Up to 300 frames, 5 s, for the race to end.
		for (int i = 0; i < 300 && race.mode.Fsm.GetCurrentState() != race.mode.raceEndState; i++)
		{
			Fly(1f / 60f);
		}
		// The killer must be a ProjectileBullet, with the camera 1 to 4.5 from it at the kill. The
		// race is won from attack mode, and time is back to 1.
		Assert.NotNull(killer.GetComponent<ProjectileBullet>());
		Assert.InRange(cameraToKiller, 1f, 4.5f);
		Assert.True(race.enemy.LifeModule.IsDead());
		Assert.Same(race.enemy.deathState, race.enemy.Fsm.GetPreviousState());
		Assert.Same(race.mode.attackingState, race.mode.LatestGameModeBeforeEnd);
		Assert.Equal(1, Blackboard.saveGame.racesWon);
		Assert.Equal(1f, Time.timeScale);
		Assert.Same(race.camera.deathState, race.camera.Fsm.GetCurrentState());
	}

	[Fact]
	public void TheHudShowsTheCountdownTheMessagesTheLifeBarsAndTheScoreAndItsButtonsReachTheInput()
	{
		Race();
		// In the countdown the skull and start button show, with countdown object 3 on and 2 off;
		// 1.5 s later object 2 has taken over.
		RaceScene.Until(() => race.mode.Fsm.GetCurrentState() == race.mode.countdownState);
		Assert.Equal(new[] { true, true, false, true }, new[] { Hud.countdownSkull.activeSelf, Hud.startButton.gameObject.activeSelf, Hud.countDownObjects[2].activeSelf, Hud.countDownObjects[3].activeSelf });
		RaceScene.Step(1.5f);
		Assert.Equal(new[] { true, false }, new[] { Hud.countDownObjects[2].activeSelf, Hud.countDownObjects[3].activeSelf });
		// Pressing start at that moment rates _EXCELLENT in its colour and shows object 1. The
		// skull goes 0.5 s later, and the rating label 1.5 s after that.
		Press(Hud.startButton);
		EngineLoop.Step(1f / 60f);
		UILabel quality = Hud.transform.Find("ActionQuality").GetComponent<UILabel>();
		Assert.Equal("_EXCELLENT", quality.text);
		Assert.Equal(Hud.excellentQualityColor, quality.color);
		Assert.Equal(new[] { false, true, false }, new[] { Hud.startButton.gameObject.activeSelf, Hud.countDownObjects[1].activeSelf, Hud.countDownObjects[2].activeSelf });
		RaceScene.Step(0.5f);
		Assert.False(Hud.countdownSkull.activeSelf);
		RaceScene.Step(1.5f);
		Assert.False(quality.gameObject.activeSelf);

		race.Mode(GameModeTypes.ATTACK);
		Assert.Equal("ATTACK", Hud.gameModeLabel.label.key);
		RaceScene.Step(1.5f);
		// Life bars are 200 wide at full life. The enemy bar is 200 times its life fraction, cut
		// to an int, and 25 damage on the player's 100 gives 200 x 0.75 = 150.
		UISprite enemyBar = Hud.transform.Find("RightPanel/LifeBar").GetComponent<UISprite>();
		Assert.Equal(new object[] { true, true, true, 1f, 200 }, new object[] { Hud.mainAttackButtonSp.gameObject.activeSelf, Hud.transform.Find("LeftPanel").gameObject.activeSelf, Hud.transform.Find("Score").gameObject.activeSelf, Hud.transform.Find("RightPanel").GetComponent<UIPanel>().alpha, enemyBar.width });
		// HUD presses reach DRInput as touches of their button keys, set on press and cleared on
		// release.
		Press(Hud.mainAttackButtonSp);
		Assert.True(DRInput.Instance.GetTouch(DRButtonKey.MAIN_ATTACK));
		RaceScene.Step(1f);
		Press(Hud.mainAttackButtonSp, false);
		Assert.False(DRInput.Instance.GetTouch(DRButtonKey.MAIN_ATTACK));
		Assert.Equal((int)(200f * race.enemy.LifeModule.GetPercentage()), enemyBar.width);
		Assert.True(enemyBar.width < 200);
		Assert.Equal(race.mode.ScoreSystem.GetTotal().ToString(), Hud.transform.Find("Score").GetComponent<UILabel>().text);
		race.player.LifeModule.ApplyDamage(25f, race.enemy.CarTransform.gameObject, race.player.CarTransform, Vector3.zero, Vector3.up, false, LifeModule.DamageTypes.NORMAL);
		Assert.Equal(150, Hud.transform.Find("LeftPanel/LifeBar").GetComponent<UISprite>().width);

		Press(Hud.secondaryButtonAttack);
		Assert.True(DRInput.Instance.GetTouch(DRButtonKey.SECONDARY_ATTACK));
		Press(Hud.secondaryButtonAttack, false);
		Press(Hud.pauseButtonSp);
		Assert.True(DRInput.Instance.GetTouch(DRButtonKey.PAUSE));
	}

	/// <summary>
	/// Degrees between the camera's forward direction and the direction to the point.
	/// </summary>
	private static float Angle(Transform _camera, Vector3 _point)
	{
		return Vector3.Angle(_camera.forward, _point - _camera.position);
	}

	[Fact]
	public void TheCameraFollowsTheRaceThroughItsStates()
	{
		Race();
		// Records the type name of each new camera state for the final check.
		List<string> states = new List<string>();
		race.camera.Fsm.OnStateChange += (_old, _new) => states.Add(_new.GetType().Name);
		Transform camera = race.camera.transform;
		Transform player = race.player.CarTransform;
		Transform enemy = race.enemy.CarTransform;
		// The intro shows the player's car, then the enemy's, from the front.
		Assert.Same(race.camera.introState, race.camera.Fsm.GetCurrentState());
		EngineLoop.Step(1f / 60f);
		// The intro shot is 2.5 right, 1.2 up and 5 ahead of the car, in the car's frame. At 0.6
		// s, past the 0.5 s player shot, it holds the same offset from the enemy and looks at the
		// point 0.8 above it.
		Assert.Equal(0f, Vector3.Distance(player.TransformPoint(new Vector3(2.5f, 1.2f, 5f)), camera.position), 2);
		RaceScene.Step(0.6f);
		Assert.Equal(0f, Vector3.Distance(enemy.TransformPoint(new Vector3(2.5f, 1.2f, 5f)), camera.position), 2);
		Assert.InRange(Angle(camera, enemy.TransformPoint(new Vector3(0f, 0.8f, 0f))), 0f, 0.1f);
		// The countdown and the start from behind the player's car.
		RaceScene.Until(() => race.mode.Fsm.GetCurrentState() == race.mode.countdownState);
		RaceScene.Step(1.2f);
		// During the countdown the camera is 5 behind and 1.8 up; after the tap that starts the
		// race, it is 4.5 behind and 2.5 up.
		Assert.Equal(0f, Vector3.Distance(player.TransformPoint(new Vector3(0f, 1.8f, -5f)), camera.position), 2);
		RaceScene.Tap();
		RaceScene.Step(1.2f);
		Assert.Equal(0f, Vector3.Distance(player.TransformPoint(new Vector3(0f, 2.5f, -4.5f)), camera.position), 1);

		// Attacking it sits by the weapons anchor and looks at the enemy, give or take its sway.
		race.Mode(GameModeTypes.ATTACK);
		RaceScene.Step(3f);
		Transform weapons = player.Find("WeaponsCamera");
		// In attack, the camera is at (1.5, 1, -3) in the frame of WeaponsCamera and aims within 1
		// degree of the point 1.5 above the enemy.
		Assert.Equal(0f, Vector3.Distance(weapons.position + weapons.rotation * new Vector3(1.5f, 1f, -3f), camera.position), 1);
		Assert.InRange(Angle(camera, enemy.position + enemy.rotation * new Vector3(0f, 1.5f, 0f)), 0f, 1f);
		// Defending, by the copilot's anchor, looking at the enemy.
		race.Mode(GameModeTypes.DEFENSE);
		RaceScene.Step(1f);
		Transform copilot = player.Find("CopilotCamera");
		// In defence, the camera is at (1, 1, -2.4) in the frame of CopilotCamera.
		Assert.Equal(0f, Vector3.Distance(copilot.position + copilot.rotation * new Vector3(1f, 1f, -2.4f), camera.position), 1);
		Assert.InRange(Angle(camera, enemy.position + enemy.rotation * new Vector3(0f, 1.5f, 0f)), 0f, 1f);

		// The copilot's lethal shot: the kill camera, then the end watching the wreck and zooming in.
		race.enemy.LifeModule.ApplyDamage(149f, player.gameObject, enemy, Vector3.zero, Vector3.up, false, LifeModule.DamageTypes.COLLISION);
		Aims(race.player);
		Press(Hud.mainAttackButtonSp);
		RaceScene.Until(() => race.mode.Fsm.GetCurrentState() == race.mode.bulletTimeState);
		Assert.Equal(0.2f, Time.timeScale);
		for (int i = 0; i < 300 && race.mode.Fsm.GetCurrentState() != race.mode.raceEndState; i++)
		{
			Fly(1f / 60f);
		}
		// After the race ends, the camera holds still, keeps the wreck centred and narrows its
		// view to 35 degrees.
		Vector3 position = camera.position;
		RaceScene.Step(2f);
		Assert.Equal(position, camera.position);
		Assert.InRange(Angle(camera, enemy.position), 0f, 0.1f);
		Assert.Equal(35f, race.camera.camera.fieldOfView, 1);
		Assert.Equal(new[] { "CarState", "CarState", "FollowState", "FollowState", "BulletTimeState", "BulletTimeState", "WatchState" }, states);
	}

	[Fact]
	public void EachPowerUpChangesItsValuesWhileItLastsAndRestoresThem()
	{
		// Every power-up lasts 1 s: the test steps 0.5 s to reach half and then 0.6 s more to pass
		// the end.
		Race(_race =>
		{
			foreach (PowerUps powerUp in _race.root.GetComponentsInChildren<PowerUps>(true))
			{
				powerUp.duration = 1f;
			}
		});
		race.Launch();
		// The enemy's car is armoured.
		LifeModule enemy = race.enemy.LifeModule;
		// The enemy's 0.8 gives the damage power-ups a base value to change.
		enemy.damageModifier = 0.8f;
		Weapon gun = race.player.Weapons.MainWeapons[0];
		Weapon pistol = race.player.Copilot.weaponCollection.MainWeapons[0];
		ScreenResolutionChanger screen = UnityEngine.Object.FindObjectOfType<ScreenResolutionChanger>();
		Material normal = screen.renderMaterial;
		GameObject weakParts = race.enemy.CarTransform.Find("XRay").gameObject;
		FastBloom bloom = race.camera.GetComponent<FastBloom>();
		// The values the power-ups touch, in order: the player's damage modifier, the enemy's
		// damage modifier, the gun and pistol magazine capacities, whether the XRay parts show,
		// whether bloom is on, and whether the screen material is unswapped.
		Func<string> values = () => string.Join(" ", race.player.LifeModule.damageModifier, enemy.damageModifier, gun.magazineCapacity, pistol.magazineCapacity, weakParts.activeSelf, bloom.enabled, screen.renderMaterial == normal);
		string before = values();
		List<string> during = new List<string>();
		// Each power-up in turn is registered, shown on the next attack, clicked and left to
		// expire, and every value must then match the starting string.
		foreach (Type type in new[] { typeof(PowerUpArmorPlates), typeof(PowerUpExtraDamage), typeof(PowerUpArmorAndDamage), typeof(PowerUpExtraAmmo), typeof(PowerUpXRay) })
		{
			// Bought in the shop, it shows on the HUD from the next attack.
			PowerUps powerUp = (PowerUps)UnityEngine.Object.FindObjectOfType(type);
			race.mode.RegisterPowerUp(powerUp);
			race.Mode(GameModeTypes.ATTACK);
			Assert.True(Hud.PowerUpBtnToggle);
			Hud.powerUpButton.SendMessage("OnClick");
			during.Add(values());
			RaceScene.Step(0.5f);
			Assert.Equal(0.5f, powerUp.GetCurrentPercent(), 1);
			RaceScene.Step(0.6f);
			Assert.False(powerUp.IsEnabled());
			Assert.Equal(before, values());
		}
		// The extra damage no longer hooks the copilot's shots.
		Assert.DoesNotContain(Get<Weapon.OnBulletShootHandler>(pistol, "OnBulletShoot").GetInvocationList(), d => d.Target is PowerUpExtraDamage);
		Assert.Equal("1 0.8 20 12 False True True", before);
		// Against the base "1 0.8 20 12": plates set the player's modifier to 0.5, extra damage
		// moves the enemy's from 0.8 to 1.2, and the combination gives 0.5 and 1.6. Extra ammo
		// doubles both magazines, to 40 and 24, and X-ray shows the weak parts and turns bloom
		// off. All five swap the screen material.
		Assert.Equal(new[] { "0.5 0.8 20 12 False True False", "1 1.2 20 12 False True False", "0.5 1.6 20 12 False True False", "1 0.8 40 24 False True False", "1 0.8 20 12 True False False" }, during);
	}

	[Fact]
	public void TheEnemyHoldsItsFireForItsDelayAndItsCopilotAimsOnlyWhileItDefends()
	{
		// The third mission's enemy, in a car with room for a copilot.
		Race(null, 2);
		race.Launch();
		LifeModule player = race.player.LifeModule;
		// Defending, the enemy's copilot opens fire after the delay, once its weapon is up; the
		// car's guns stay quiet.
		race.Mode(GameModeTypes.ATTACK);
		Aims(race.enemy);
		// After 2.9 s there has been no hit yet. Two more seconds of flight bring the copilot's
		// first hits.
		RaceScene.Step(2.9f);
		Assert.Equal(100f, player.GetCurrentLife());
		Fly(2f);
		Assert.True(player.GetCurrentLife() < 100f);
		Assert.True(race.enemy.Copilot.weaponCollection.MainWeapons[0].GetTotalShots() > 0f);
		Assert.Equal(0f, race.enemy.Weapons.MainWeapons[0].GetTotalShots());

		// Attacking, it waits again before its car's guns fire, and its copilot's aimers are
		// released.
		race.Mode(GameModeTypes.DEFENSE);
		float life = player.GetCurrentLife();
		RaceScene.Step(2.9f);
		Assert.Equal(life, player.GetCurrentLife());
		bool copilotTrigger = false;
		// Two seconds of frames, noting whether either copilot aimer pressed its trigger on any of
		// them.
		for (int i = 0; i < 120; i++)
		{
			Fly(1f / 60f);
			copilotTrigger |= race.initializer.primaryCopilotAimingIa.IsTriggerPressed() || race.initializer.secondaryCopilotAimingIa.IsTriggerPressed();
		}
		Assert.True(player.GetCurrentLife() < life);
		Assert.False(copilotTrigger);
	}

	/// <summary>
	/// Reads the aimer's precission member by name.
	/// </summary>
	private static float Precision(AimingIA _aimer)
	{
		return Get<float>(_aimer, "precission");
	}

	[Fact]
	public void HitsOnTheEnemysWeaponsCostItsAimersPrecisionAndEachKindOfDamageScoresApart()
	{
		Race();
		race.Launch();
		race.Mode(GameModeTypes.ATTACK);
		LifeModule enemy = race.enemy.LifeModule;
		Transform car = race.enemy.CarTransform;
		GameObject gun = race.player.Weapons.MainWeapons[0].gameObject;
		GameObject rockets = race.player.Weapons.SecondaryWeapons[0].gameObject;
		// As a weapon's hit lands: the damage, the part hit and its damage type.
		enemy.ApplyDamage(2f, gun, car.Find("Root/Body/Gun"), car.position, Vector3.up, false, LifeModule.DamageTypes.WEAPON);
		enemy.ApplyDamage(20f, rockets, car.Find("Root/Body/Rockets"), car.position, Vector3.up, false, LifeModule.DamageTypes.WEAPON);
		// The 2-damage hit on the Gun part leaves the primary aimer at 0.98 precision, while the
		// 20-damage hit on Rockets takes the secondary aimer to 0.
		Assert.Equal(new[] { 0.98f, 0f }, new[] { Precision(race.initializer.primaryWeaponAimingIa), Precision(race.initializer.secondaryWeaponAimingIa) });
		enemy.ApplyDamage(3f, gun, car, car.position, Vector3.up, false, LifeModule.DamageTypes.NORMAL);
		enemy.ApplyDamage(4f, gun, car, car.position, Vector3.up, false, LifeModule.DamageTypes.REDUCED);
		enemy.ApplyDamage(5f, rockets, car, car.position, Vector3.up, false, LifeModule.DamageTypes.HEAVY);
		enemy.ApplyDamage(6f, race.player.CarTransform.gameObject, car, car.position, Vector3.up, false, LifeModule.DamageTypes.COLLISION);
		enemy.SetLife(enemy.GetCurrentLife() + 10f, gun, car, car.position, Vector3.up, LifeModule.DamageTypes.NORMAL);
		// Normal damage scores 3 + 4 = 7, counting the reduced hit, and heavy damage scores 5.
		// Critical damage collects the two weapon hits and the collision, 2 + 20 + 6 = 28. The 10
		// restored through SetLife scores nothing.
		Assert.Equal(new[] { 7f, 5f, 28f }, new[] { Score(ScoreTypes.NORMAL_DAMAGE), Score(ScoreTypes.HEAVY_DAMAGE), Score(ScoreTypes.CRITICAL_DAMAGE) });

		// Each hit jolts the enemy's body, which settles back.
		Transform body = car.Find("Root");
		Assert.NotEqual(Vector3.zero, body.localPosition);
		RaceScene.Step(0.1f);
		Assert.Equal(Vector3.zero, body.localPosition);
	}

	[Fact]
	public void TheRocketsChargeOnlyOnceLoadedAndAMissileHomesOnItsPointThenOnTheCarsCentre()
	{
		Race();
		race.Launch();
		race.Mode(GameModeTypes.ATTACK);
		// Reloading since the start, the sight does not close until the rockets are back.
		Weapon rockets = race.player.Weapons.SecondaryWeapons[0];
		// Pressed while the rockets reload, the player enters the aiming state but time stays at
		// 1. After the reload it slows to 0.5.
		Press(Hud.secondaryButtonAttack);
		RaceScene.Step(1f);
		Assert.Same(race.player.playerAimingState, race.player.Fsm.GetCurrentState());
		Assert.True(rockets.IsReloading());
		Assert.Equal(1f, Time.timeScale);
		RaceScene.Step(5f);
		Assert.Equal(0.5f, Time.timeScale);
		Press(Hud.secondaryButtonAttack, false);
		RaceScene.Step(0.1f);

		// Nothing stops it here, so it flies to the point it was aimed at and on to the car's centre.
		Missile missile = (Missile)rockets.LastShot;
		Transform enemy = race.enemy.CarTransform;
		// The aim point is 1 to 2 above the enemy's origin. One second later the missile is within
		// 0.01 of that origin.
		Vector3 aim = missile.GetTargetCollisionPosition() - enemy.position;
		Assert.InRange(aim.y, 1f, 2f);
		RaceScene.Step(1f);
		Assert.InRange(Vector3.Distance(enemy.position, missile.transform.position), 0f, 0.01f);
	}

	[Fact]
	public void AMissilesLethalHitReplaysInBulletTimeAndTheFirstMissileThereKills()
	{
		Race();
		race.Launch();
		race.Mode(GameModeTypes.ATTACK);
		// 140 of 150 leaves 10, less than the missile's 20, so the missile's hit is lethal and
		// turns into bullet time.
		race.enemy.LifeModule.ApplyDamage(140f, race.player.CarTransform.gameObject, race.enemy.CarTransform, Vector3.zero, Vector3.up, false, LifeModule.DamageTypes.COLLISION);
		Weapon rockets = race.player.Weapons.SecondaryWeapons[0];
		RaceScene.Step(3f);
		Press(Hud.secondaryButtonAttack);
		RaceScene.Step(3f);
		Press(Hud.secondaryButtonAttack, false);
		// Up to 2 s of frames for the missile to reach the enemy and start bullet time.
		for (int i = 0; i < 120 && race.mode.Fsm.GetCurrentState() != race.mode.bulletTimeState; i++)
		{
			Fly(1f / 60f);
		}
		Assert.Same(race.mode.bulletTimeState, race.mode.Fsm.GetCurrentState());
		Assert.Equal(10f, race.enemy.LifeModule.GetCurrentLife());

		// Shots are counted only from bullet time on. A single rocket shot there must be the
		// killer.
		List<Bullet> shots = new List<Bullet>();
		rockets.OnBulletShoot += (_direction, _weapon, _target) => shots.Add(_weapon.LastShot);
		GameObject killer = null;
		race.enemy.LifeModule.OnKill += (_killer, _point, _normal) => killer = _killer;
		for (int i = 0; i < 300 && race.mode.Fsm.GetCurrentState() != race.mode.raceEndState; i++)
		{
			Fly(1f / 60f);
		}
		Assert.Single(shots);
		Assert.Same(shots[0].gameObject, killer);
		Assert.IsType<Missile>(shots[0]);
		Assert.Equal(1, Blackboard.saveGame.racesWon);
	}

	// How far the camera looks right of the point, in degrees.
	private static float Yaw(Transform _camera, Vector3 _point)
	{
		// In the camera's frame, atan2(x, z) is the angle to the right of forward, and negating it
		// turns that into how far the camera looks right. A point at local (-0.1, 0, 1) gives
		// about +5.7.
		Vector3 to = _camera.InverseTransformDirection(_point - _camera.position);
		return -(float)Math.Atan2(to.x, to.z) * Mathf.Rad2Deg;
	}

	[Fact]
	public void TheCombatCameraTurnsWithTheTiltTheWayTheSaveSaysWidensAsTheEnemyNearsAndFlashesOnHits()
	{
		Race();
		race.Launch();
		race.Mode(GameModeTypes.ATTACK);
		// Gives the cars a target distance of 25.
		race.distance.targetDistance = 25f;
		RaceScene.Step(1f);
		Transform camera = race.camera.transform;
		Transform enemy = race.enemy.CarTransform;
		Func<float> yaw = () => Yaw(camera, enemy.position + enemy.rotation * new Vector3(0f, 1.5f, 0f));
		Assert.InRange(yaw(), -1f, 1f);
		// A tilt of 0.2 on x turns the view 5 to 7 degrees right of the enemy, and invertX mirrors
		// it.
		Input.SetAcceleration(new Vector3(0.2f, 0f, 0f));
		RaceScene.Step(0.1f);
		Assert.InRange(yaw(), 5f, 7f);
		Blackboard.saveGame.invertX = true;
		RaceScene.Step(0.1f);
		Assert.InRange(yaw(), -7f, -5f);
		Input.SetAcceleration(Vector3.zero);
		Blackboard.saveGame.invertX = false;

		// The wider the gap, the narrower the view: 60 degrees up to 14 m, 35 from 27 m.
		Assert.Equal(60f, race.camera.camera.fieldOfView, 1);
		RaceScene.Step(6f);
		// gap is the squared distance. The field of view must be within 1 of 60 - (gap - 200) /
		// 22, so 26 m, with a gap of 676, gives 60 - 21.6 = 38.4.
		float gap = (enemy.position - race.player.CarTransform.position).sqrMagnitude;
		Assert.InRange(race.camera.camera.fieldOfView, 59f - (gap - 200f) / 22f, 61f - (gap - 200f) / 22f);
		Assert.InRange(race.camera.camera.fieldOfView, 35f, 40f);

		// A hit on the player's car flashes the distortion for a moment.
		HitDistortionEffect distortion = race.camera.GetComponent<HitDistortionEffect>();
		// A 5-damage hit from the enemy's gun turns the hit distortion on for less than 0.4 s.
		race.player.LifeModule.ApplyDamage(5f, race.enemy.Weapons.MainWeapons[0].gameObject, race.player.CarTransform, Vector3.zero, Vector3.up, false, LifeModule.DamageTypes.NORMAL);
		Assert.True(distortion.enabled);
		RaceScene.Step(0.4f);
		Assert.False(distortion.enabled);
	}

	[Fact]
	public void APowerUpStopsAtItsButtonAndThroughTransitionsKeepsItsTimeAndIsSpentAtTheEnd()
	{
		// The plates last 2 s in this test.
		Race(_race => _race.root.GetComponentInChildren<PowerUpArmorPlates>(true).duration = 2f);
		PowerUps plates = UnityEngine.Object.FindObjectOfType<PowerUpArmorPlates>();
		race.mode.RegisterPowerUp(plates);
		race.Launch();
		race.Mode(GameModeTypes.ATTACK);
		LifeModule player = race.player.LifeModule;
		// Each click toggles the plates. They are on for 0.5 s, then off, with the modifier back
		// to 1. After 0.5 s more they still have 0.75 left, so their time only runs while they are
		// on.
		Hud.powerUpButton.SendMessage("OnClick");
		RaceScene.Step(0.5f);
		Hud.powerUpButton.SendMessage("OnClick");
		Assert.Equal(new object[] { false, 1f }, new object[] { plates.IsEnabled(), player.damageModifier });
		RaceScene.Step(0.5f);
		Assert.Equal(0.75f, plates.GetCurrentPercent(), 2);
		Hud.powerUpButton.SendMessage("OnClick");
		Assert.Equal(0.5f, player.damageModifier);

		// Off through the transition's cinematic, back on in the next mode.
		race.modeTrigger.newMode = GameModeTypes.DEFENSE;
		// Crossing the transition turns the plates off and restores the modifier. Crossing the
		// mode trigger, once by the player and once by the enemy, turns them back on with the same
		// 0.75 left.
		race.Cross(race.transition);
		Assert.Equal(new object[] { false, 1f }, new object[] { plates.IsEnabled(), player.damageModifier });
		RaceScene.Step(0.5f);
		race.Cross(race.modeTrigger);
		race.Cross(race.modeTrigger, race.enemy);
		Assert.Equal(new object[] { true, 0.5f }, new object[] { plates.IsEnabled(), player.damageModifier });
		Assert.Equal(0.75f, plates.GetCurrentPercent(), 2);

		// 1.6 s uses up the remaining 1.5 s. Once spent, the plates cannot be re-enabled by a
		// click.
		RaceScene.Step(1.6f);
		Assert.False(plates.IsEnabled());
		Hud.powerUpButton.SendMessage("OnClick");
		Assert.Equal(new object[] { false, 1f }, new object[] { plates.IsEnabled(), player.damageModifier });
	}

	[Fact]
	public void InDefenceTheTriggerWaitsForTheCopilotsWeaponToBeUp()
	{
		Race();
		race.Launch();
		race.Mode(GameModeTypes.DEFENSE);
		Weapon pistol = race.player.Copilot.weaponCollection.MainWeapons[0];
		// Pressed before the aiming pose, the copilot is out but fires nothing. After Aims the
		// pistol shoots, and the car's guns stay silent.
		Press(Hud.mainAttackButtonSp);
		RaceScene.Step(1f);
		Assert.True(race.player.Copilot.gameObject.activeSelf);
		Assert.Equal(0f, pistol.GetTotalShots());
		Aims(race.player);
		RaceScene.Step(1f);
		Assert.True(pistol.GetTotalShots() > 0f);
		Assert.Equal(0f, race.player.Weapons.MainWeapons[0].GetTotalShots());
	}

	[Fact]
	public void TheChargeButtonStandsInForTheAttackButtonsAndTheCurveShowsNone()
	{
		Race();
		// In charge mode the charge button is expected to take the attack button's position, (3,
		// -2, 0).
		Hud.mainAttackButtonSp.transform.position = new Vector3(3f, -2f, 0f);
		race.Launch();
		// The QTE launches 0.2 s into charging, and a press when timeSinceQteLaunched reaches 0.92
		// is rated EXCELLENT.
		race.mode.chargingState.timeToLaunchQTE = 0.2f;
		race.Mode(GameModeTypes.CHARGE);
		Assert.Equal(new[] { true, false, false }, new[] { Hud.ChargeBtnToggle, Hud.MainAttackBtnToggle, Hud.SecondaryAttackBtn });
		Assert.Equal(new Vector3(3f, -2f, 0f), Hud.chargeButtonSp.transform.position);
		RaceScene.Until(() => race.mode.chargingState.timeSinceQteLaunched >= 0.92f);
		Press(Hud.chargeButtonSp);
		RaceScene.Step(1f / 30f);
		Press(Hud.chargeButtonSp, false);
		Assert.Equal(PlayerActionQuality.EXCELLENT, race.mode.chargingState.lastEvaluation);

		// Curve mode shows neither the attack nor the charge buttons but keeps the left panel;
		// defence brings the attack buttons back.
		race.Mode(GameModeTypes.CURVE);
		Assert.Equal(new[] { false, false, false, true }, new[] { Hud.ChargeBtnToggle, Hud.MainAttackBtnToggle, Hud.SecondaryAttackBtn, Hud.transform.Find("LeftPanel").gameObject.activeSelf });
		race.Mode(GameModeTypes.DEFENSE);
		Assert.Equal(new[] { true, true }, new[] { Hud.MainAttackBtnToggle, Hud.SecondaryAttackBtn });
	}
}

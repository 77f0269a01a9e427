using System;
using System.Collections.Generic;
using System.Reflection;
using IxvoZo;
using UnityEngine;
using Xunit;

// Combat, power-ups, bullet time, the HUD and the camera in the race, on the race fixture.
public class RaceCombatTests : RaceTest
{
	private RaceScene race;

	public RaceCombatTests()
	{
		RaceScene.StartGame();
		Blackboard.campaignManager.SelectCampaign(Blackboard.campaignManager.campaigns[0]);
	}

	private static DRHud Hud
	{
		get { return DRHud.Instance; }
	}

	// The first mission, the player with the gunner as copilot, and the scene's values for combat
	// that the fixture leaves unset: the enemy's aimers see the player's car and the floor, bullet
	// time has its bullet for the guns, the power-ups their screen materials and the screen effect
	// they swap them into, and the camera its bloom.
	private RaceScene Race(Action<RaceScene> _setUp = null)
	{
		Blackboard.campaignManager.GetRace(RaceType.SeasonMission, 0).playerCopilot = 1;
		race = RaceScene.Build();
		race.camera.introState.introTime = 1f;
		race.camera.introState.enemyTime = 0.5f;
		foreach (AimingIA aimer in race.initializer.GetComponentsInChildren<AimingIA>(true))
		{
			aimer.castMask = LayerMask.GetMask("Player", "Floor");
		}
		GameObject bullet = race.Add("KillBullet");
		bullet.SetActive(false);
		bullet.AddComponent<SphereCollider>();
		bullet.AddComponent<Rigidbody>();
		race.mode.bulletTimeState.bulletForNormalWeapons = bullet.AddComponent<ProjectileBullet>();
		race.mode.bulletTimeState.bulletForNormalWeapons.moveSpeed = 60f;
		race.Add("ScreenResolution").AddComponent<ScreenResolutionChanger>().renderMaterial = new Material((Shader)null);
		foreach (PowerUps powerUp in race.root.GetComponentsInChildren<PowerUps>(true))
		{
			foreach (FieldInfo field in powerUp.GetType().GetFields())
			{
				if (field.FieldType == typeof(Material))
				{
					field.SetValue(powerUp, new Material((Shader)null));
				}
			}
		}
		race.camera.gameObject.AddComponent<FastBloom>();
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

	private void Hold(Component _button, float _seconds)
	{
		Press(_button);
		Fly(_seconds);
		Press(_button, false);
	}

	// Steps, and each bullet that reaches its aim point gets the contact that the physics engine
	// would send.
	private static void Fly(float _seconds)
	{
		for (float t = 0f; t < _seconds - 1e-4f; t += 1f / 60f)
		{
			EngineLoop.Step(1f / 60f);
			foreach (Bullet bullet in UnityEngine.Object.FindObjectsOfType<Bullet>())
			{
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
		float enemyLife = race.enemy.LifeModule.GetCurrentLife();
		Assert.InRange(enemyLife, 100f, 140f);
		Assert.Equal(150f - enemyLife, Score(ScoreTypes.NORMAL_DAMAGE));

		// The rockets, reloaded since the start: held, the sight closes in slow motion; released,
		// they fire a missile at the car.
		Press(Hud.secondaryButtonAttack);
		Fly(0.5f);
		Assert.Same(race.player.playerAimingState, race.player.Fsm.GetCurrentState());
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
		Assert.Equal(enemyLife - 20f, race.enemy.LifeModule.GetCurrentLife());
		Assert.Equal(20f, Score(ScoreTypes.HEAVY_DAMAGE));

		// In defence the copilot fires once it has its weapon up, while the enemy opens fire.
		race.Mode(GameModeTypes.DEFENSE);
		Aims(race.player);
		Hold(Hud.mainAttackButtonSp, 2f);
		Assert.True(race.enemy.LifeModule.GetCurrentLife() < enemyLife - 20f);
		Assert.True(race.player.Copilot.weaponCollection.MainWeapons[0].GetTotalShots() > 0f);
		for (int i = 0; i < 20 && !race.player.LifeModule.IsDead(); i++)
		{
			Fly(0.5f);
		}
		Assert.Same(race.mode.raceEndState, race.mode.Fsm.GetCurrentState());
		Assert.Equal(new[] { 0, 1 }, new[] { Blackboard.saveGame.racesWon, Blackboard.saveGame.racesLost });
		Assert.Same(race.camera.deathState, race.camera.Fsm.GetCurrentState());
		Assert.Equal(0f, DRHud.Instance.transform.Find("LeftPanel/LifeBar").GetComponent<UISprite>().width);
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
		Assert.Equal(0.2f, Time.timeScale);
		Weapon gun = race.player.Weapons.MainWeapons[0];
		Assert.Same(race.mode.bulletTimeState.bulletForNormalWeapons, gun.bullet);

		// The guns fire the bullet in slow motion; the fourth is the killer, and the camera rides
		// along behind it.
		GameObject killer = null;
		float cameraToKiller = 0f;
		race.enemy.LifeModule.OnKill += (_killer, _point, _normal) =>
		{
			killer = _killer;
			cameraToKiller = Vector3.Distance(race.camera.transform.position, _killer.transform.position);
		};
		for (int i = 0; i < 300 && race.mode.Fsm.GetCurrentState() != race.mode.raceEndState; i++)
		{
			Fly(1f / 60f);
		}
		Assert.NotNull(killer.GetComponent<ProjectileBullet>());
		Assert.InRange(cameraToKiller, 1f, 3f);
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
		RaceScene.Until(() => race.mode.Fsm.GetCurrentState() == race.mode.countdownState);
		Assert.Equal(new[] { true, true, false, true }, new[] { Hud.countdownSkull.activeSelf, Hud.startButton.gameObject.activeSelf, Hud.countDownObjects[2].activeSelf, Hud.countDownObjects[3].activeSelf });
		RaceScene.Step(1.5f);
		Assert.Equal(new[] { true, false }, new[] { Hud.countDownObjects[2].activeSelf, Hud.countDownObjects[3].activeSelf });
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
		UISprite enemyBar = Hud.transform.Find("RightPanel/LifeBar").GetComponent<UISprite>();
		Assert.Equal(new object[] { true, true, true, 1f, 200 }, new object[] { Hud.mainAttackButtonSp.gameObject.activeSelf, Hud.transform.Find("LeftPanel").gameObject.activeSelf, Hud.transform.Find("Score").gameObject.activeSelf, Hud.transform.Find("RightPanel").GetComponent<UIPanel>().alpha, enemyBar.width });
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

	private static float Angle(Transform _camera, Vector3 _point)
	{
		return Vector3.Angle(_camera.forward, _point - _camera.position);
	}

	[Fact]
	public void TheCameraFollowsTheRaceThroughItsStates()
	{
		Race();
		List<string> states = new List<string>();
		race.camera.Fsm.OnStateChange += (_old, _new) => states.Add(_new.GetType().Name);
		Transform camera = race.camera.transform;
		Transform player = race.player.CarTransform;
		Transform enemy = race.enemy.CarTransform;
		// The intro shows the player's car, then the enemy's, from the front.
		Assert.Same(race.camera.introState, race.camera.Fsm.GetCurrentState());
		EngineLoop.Step(1f / 60f);
		Assert.Equal(0f, Vector3.Distance(player.TransformPoint(new Vector3(2.5f, 1.2f, 5f)), camera.position), 2);
		RaceScene.Step(0.6f);
		Assert.Equal(0f, Vector3.Distance(enemy.TransformPoint(new Vector3(2.5f, 1.2f, 5f)), camera.position), 2);
		Assert.InRange(Angle(camera, enemy.TransformPoint(new Vector3(0f, 0.8f, 0f))), 0f, 0.1f);
		// The countdown and the start from behind the player's car.
		RaceScene.Until(() => race.mode.Fsm.GetCurrentState() == race.mode.countdownState);
		RaceScene.Step(1.2f);
		Assert.Equal(0f, Vector3.Distance(player.TransformPoint(new Vector3(0f, 1.8f, -5f)), camera.position), 2);
		RaceScene.Tap();
		RaceScene.Step(1.2f);
		Assert.Equal(0f, Vector3.Distance(player.TransformPoint(new Vector3(0f, 2.5f, -4.5f)), camera.position), 1);

		// Attacking it sits by the weapons anchor and looks at the enemy, give or take its sway.
		race.Mode(GameModeTypes.ATTACK);
		RaceScene.Step(3f);
		Transform weapons = player.Find("WeaponsCamera");
		Assert.Equal(0f, Vector3.Distance(weapons.position + weapons.rotation * new Vector3(1.5f, 1f, -3f), camera.position), 1);
		Assert.InRange(Angle(camera, enemy.position + enemy.rotation * new Vector3(0f, 1.5f, 0f)), 0f, 1f);
		// Defending, by the copilot's anchor, looking at the enemy.
		race.Mode(GameModeTypes.DEFENSE);
		RaceScene.Step(1f);
		Transform copilot = player.Find("CopilotCamera");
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
		Race(_race =>
		{
			foreach (PowerUps powerUp in _race.root.GetComponentsInChildren<PowerUps>(true))
			{
				powerUp.duration = 1f;
			}
			_race.root.GetComponentInChildren<PowerUpExtraDamage>(true).damageIncrease = 1.5f;
		});
		race.Launch();
		// The enemy's car is armoured.
		LifeModule enemy = race.enemy.LifeModule;
		enemy.damageModifier = 0.8f;
		Weapon gun = race.player.Weapons.MainWeapons[0];
		Weapon pistol = race.player.Copilot.weaponCollection.MainWeapons[0];
		ScreenResolutionChanger screen = UnityEngine.Object.FindObjectOfType<ScreenResolutionChanger>();
		Material normal = screen.renderMaterial;
		GameObject weakParts = race.enemy.CarTransform.Find("XRay").gameObject;
		FastBloom bloom = race.camera.GetComponent<FastBloom>();
		Func<string> values = () => string.Join(" ", race.player.LifeModule.damageModifier, enemy.damageModifier, gun.magazineCapacity, pistol.magazineCapacity, weakParts.activeSelf, bloom.enabled, screen.renderMaterial == normal);
		string before = values();
		List<string> during = new List<string>();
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
		Assert.Equal("1 0.8 20 12 False True True", before);
		Assert.Equal(new[] { "0.5 0.8 20 12 False True False", "1 1.2 20 12 False True False", "0.5 1.6 20 12 False True False", "1 0.8 40 24 False True False", "1 0.8 20 12 True False False" }, during);
	}
}

/*
 * Each test builds the objects a script expects and drives the clock with Step or EngineLoop.Step.
 * It then checks the results through engine state such as audio volume, Time, render textures,
 * transforms and PlayerPrefs. WaypointCam keeps its waypoints in a static field, so Dispose clears
 * it before the base teardown. The Fyber test calls Boot first and clears the one error the
 * manager is expected to log from the shared errors list.
 */
using System;
using System.Collections.Generic;
using FyberPlugin;
using IxvoZo;
using UnityEngine;
using Xunit;

// Music, ads, quality settings, camera helpers and the developer tools, through the game's own scripts.
public class MediaAndToolsTests : EngineTest
{
	public override void Dispose()
	{
		// Being static, the waypoints registered by one test would otherwise carry over into the
		// next.
		WaypointCam.waypoints = null;
		base.Dispose();
	}

	private static Camera MainCamera()
	{
		// Tagged MainCamera so that scripts looking up the main camera find this one.
		GameObject go = Make("Main Camera", typeof(Camera));
		go.tag = "MainCamera";
		go.SetActive(true);
		return go.GetComponent<Camera>();
	}

	[Fact]
	public void MusicFadesOutAndInInRealSecondsAndSwitchesTracks()
	{
		GameObject go = Make("Music", typeof(AudioSource), typeof(MusicManager));
		go.SetActive(true);
		AudioSource source = go.GetComponent<AudioSource>();
		AudioClip menu = new AudioClip { name = "menu", length = 100f };
		AudioClip race = new AudioClip { name = "race", length = 100f };

		MusicManager.Instance.Play(menu);
		// Fading from 1 to 0 over one second gives about 0.5 at half time and silence by 1.1 s.
		MusicManager.Instance.SetVolume(0f, 1f);
		Step(0.5f);
		Assert.InRange(source.volume, 0.45f, 0.55f);
		Step(0.6f);
		Assert.Equal(0f, source.volume);

		// At timeScale 0.5 the fade still takes one real second, so it is not slowed by
		// Time.timeScale.
		Time.timeScale = 0.5f;
		MusicManager.Instance.Play(race);
		MusicManager.Instance.SetVolume(1f, 1f);
		Step(0.5f);
		Assert.InRange(source.volume, 0.45f, 0.55f);
		Step(0.6f);
		Assert.Equal(1f, source.volume);
		Assert.Same(race, source.clip);
		Assert.True(source.isPlaying);
	}

	[Fact]
	public void SoundPoolHandsOutAFreeSourceBeforeCuttingOnePlaying()
	{
		SoundManager.Instance.maxSounds = 2;
		AudioSource longSound = SoundManager.Instance.PlaySound(new AudioClip { length = 10f });
		AudioSource shortSound = SoundManager.Instance.PlaySound(new AudioClip { length = 0.1f });
		// After 0.2 s the 0.1 s clip has ended while the 10 s clip still plays.
		Step(0.2f);

		AudioSource next = SoundManager.Instance.PlaySound(new AudioClip { length = 1f });

		// With both sources taken, the finished source is reused rather than the long one, which
		// keeps playing.
		Assert.Same(shortSound, next);
		Assert.True(longSound.isPlaying);
	}

	[Fact]
	public void FyberRequestsAreAnsweredWithNoAdAndTheVideoFailsOnce()
	{
		Boot();
		int finished = 0, failed = 0;

		FyberManager.Instance.LoadVideoReward(() => finished++, () => failed++);
		FyberManager.Instance.InterstitialRequest();
		FyberManager.Instance.OfferWallRequest();
		// Nothing is answered inside the request calls. After a frame and the three shows, the
		// video's failure callback has run exactly once.
		Assert.Equal(0, failed);
		EngineLoop.Step(1f / 60f);
		FyberManager.Instance.ShowVideo();
		FyberManager.Instance.ShowInterstitial();
		FyberManager.Instance.ShowOfferWall();
		Assert.Equal(1, failed);

		// The failure cleared the first caller's callbacks: a second request fails only its own.
		FyberManager.Instance.LoadVideoReward(() => finished++, () => failed++);
		EngineLoop.Step(1f / 60f);
		Assert.Equal(2, failed);
		// The success callback never runs.
		Assert.Equal(0, finished);
		// Showing a video that never came is logged as an error by the manager.
		Assert.Single(errors);
		// The expected error is removed so it is not left in the shared list.
		errors.Clear();
	}

	[Fact]
	public void ChosenQualityIsSavedAndAppliedToTheCameraEffectsTheResolutionAndTheFlares()
	{
		// The saved level 3 is read when the quality objects start.
		PlayerPrefs.SetInt("isQualitySaved", 1);
		PlayerPrefs.SetInt("AndroidQualitySetting", 3);
		Camera camera = MainCamera();
		camera.gameObject.AddComponent<FastBloom>();
		camera.gameObject.AddComponent<AmplifyColorEffect>();
		ReflectionFx fx = camera.gameObject.AddComponent<ReflectionFx>();
		fx.reflectiveMaterials = new[] { new Material(Shader.Find("Bravo/Reflective")) };
		GameObject scaler = Make("Resolution", typeof(ScreenResolutionChanger));
		scaler.GetComponent<ScreenResolutionChanger>().renderMaterial = new Material(Shader.Find("Unlit/Texture"));
		scaler.SetActive(true);
		GameObject config = Make("Quality", typeof(QualityAutoConfig));
		config.SetActive(true);
		GameObject flare = Make("Flare", typeof(DisableByQuality));
		flare.SetActive(true);

		RenderTexture target = camera.targetTexture;
		// Level 3 renders at 0.8 of the screen size. Bloom, colour grading and reflections are
		// off, reflective materials use the lightmap shader, and the far plane is 1000 with fog.
		Assert.Equal((int)(Screen.width * 0.8f), target.width);
		Assert.Equal((int)(Screen.height * 0.8f), target.height);
		Assert.True(flare.activeSelf);
		Assert.False(camera.GetComponent<FastBloom>().enabled);
		Assert.False(camera.GetComponent<AmplifyColorEffect>().enabled);
		Assert.False(fx.enabled);
		Assert.Equal("Bravo/Unlit/Texture Lightmap", fx.reflectiveMaterials[0].shader.name);
		Assert.Equal(1000f, camera.farClipPlane);
		Assert.True(RenderSettings.fog);

		// One level up: bloom, a longer view; then down to the first, saved for the next start.
		QualitySettingsConfigurator.Instance.ModifyCurrentQualityLevel(1);
		Assert.True(camera.GetComponent<FastBloom>().enabled);
		Assert.Equal(1500f, camera.farClipPlane);
		// From level 4, −3 gives 1, which is saved and renders at 0.6 of the screen with fog off.
		QualitySettingsConfigurator.Instance.ModifyCurrentQualityLevel(-3);
		Assert.Equal(1, PlayerPrefs.GetInt("AndroidQualitySetting"));
		Assert.Equal((int)(Screen.width * 0.6f), camera.targetTexture.width);
		Assert.False(camera.GetComponent<FastBloom>().enabled);
		Assert.False(RenderSettings.fog);
		// A flare created after the drop switches itself off at level 1, while the first flare
		// stayed on at level 3.
		GameObject laterFlare = Make("Flare", typeof(DisableByQuality));
		laterFlare.SetActive(true);
		Assert.False(laterFlare.activeSelf);
	}

	[Fact]
	public void SlowMotionKeepsFiftyPhysicsStepsPerScaledSecondDownAndBack()
	{
		Make("Slowmo", typeof(SlowmotionTimeScaleController)).SetActive(true);
		foreach (float scale in new[] { 0.5f, 0.25f, 1f })
		{
			Time.timeScale = scale;
			EngineLoop.Step(1f / 60f);
			// Each frame sets fixedDeltaTime to 0.02 × timeScale: 0.01 at 0.5, 0.005 at 0.25 and
			// 0.02 again at 1.
			Assert.Equal(0.02f * scale, Time.fixedDeltaTime, 5);
		}
	}

	[Fact]
	public void FollowersAndBillboardsMoveAndTurnAsSet()
	{
		Transform car = new GameObject("Car").transform;
		car.position = new Vector3(10f, 0f, 0f);
		// A yaw of 90° makes the car face +x, so the offset below is applied in that frame.
		car.eulerAngles = new Vector3(0f, 90f, 0f);
		GameObject fixedGo = Make("Fixed", typeof(SimpleFollow));
		SimpleFollow fixedFollow = fixedGo.GetComponent<SimpleFollow>();
		fixedFollow.targetTransform = car;
		fixedFollow.fixedToTarget = true;
		fixedFollow.offset = new Vector3(0f, 2f, -5f);
		fixedFollow.lookAtPlayer = true;
		GameObject looseGo = Make("Loose", typeof(SimpleFollow));
		SimpleFollow loose = looseGo.GetComponent<SimpleFollow>();
		loose.targetTransform = car;
		loose.speed = 2f;
		fixedGo.SetActive(true);
		looseGo.SetActive(true);
		// One frame runs with the car at x 10 before it jumps to x 20.
		EngineLoop.Step(1f / 60f);
		car.position = new Vector3(20f, 0f, 0f);
		Step(0.5f);

		// Behind the car in its own frame: facing +x, 5 back is x - 5.
		AssertNear(new Vector3(15f, 2f, 0f), fixedGo.transform.position);
		AssertNear(car.forward, fixedGo.transform.forward);
		// The loose follower eases toward the car. After 0.5 s it is between 15 and 19.9, and 5 s
		// later within 0.1 of x 20.
		float x = looseGo.transform.position.x;
		Assert.InRange(x, 15f, 19.9f);
		Step(5f);
		Assert.InRange(looseGo.transform.position.x, 19.9f, 20f);

		Camera camera = MainCamera();
		camera.transform.eulerAngles = new Vector3(20f, 30f, 0f);
		GameObject sprite = Make("Sprite", typeof(Billboard));
		GameObject upright = Make("Upright", typeof(Billboard));
		upright.GetComponent<Billboard>().isVerticalBillboard = true;
		sprite.SetActive(true);
		upright.SetActive(true);
		EngineLoop.Step(1f / 60f);
		// A plain billboard copies the camera's forward, including the 20° pitch. The vertical one
		// keeps only the 30° yaw.
		AssertNear(camera.transform.forward, sprite.transform.forward);
		AssertNear(Quaternion.Euler(0f, 30f, 0f) * Vector3.forward, upright.transform.forward);
	}

	[Fact]
	public void CamNoiseShakesWithinItsRangeAndSettlesWhenDisabled()
	{
		GameObject go = Make("Noise", typeof(CamNoise));
		CamNoise noise = go.GetComponent<CamNoise>();
		noise.noise = 0.5f;
		noise.noiseTime = 0.5f;
		go.SetActive(true);
		float largest = 0f;
		for (int i = 0; i < 120; i++)
		{
			EngineLoop.Step(1f / 60f);
			Vector3 p = go.transform.localPosition;
			Assert.Equal(0f, p.z);
			// The offset never exceeds the 0.5 noise, never leaves the z plane, and must pass 0.05
			// at some point in two seconds.
			Assert.True(p.magnitude <= 0.5f + 1e-4f);
			largest = Mathf.Max(largest, p.magnitude);
		}
		Assert.True(largest > 0.05f);

		// Once deactivated and 0.6 s have passed, just over noiseTime, the offset is back at zero.
		go.SetActive(false);
		Step(0.6f);
		AssertNear(Vector3.zero, go.transform.localPosition);
	}

	[Fact]
	public void FlyCamFliesAlongTheWaypointsThatWaypointCamRegisters()
	{
		GameObject path = Make("Path", typeof(WaypointCam));
		Vector3[] points = { new Vector3(0f, 0f, 60f), new Vector3(60f, 0f, 60f) };
		foreach (Vector3 point in points)
		{
			Transform waypoint = new GameObject("Waypoint").transform;
			waypoint.parent = path.transform;
			waypoint.position = point;
		}
		path.SetActive(true);
		GameObject cam = Make("FlyCam", typeof(FlyCam));
		cam.transform.position = new Vector3(0f, 0f, -30f);
		cam.GetComponent<FlyCam>().rotateSpeed = 3f;
		cam.SetActive(true);

		// For a path with two child waypoints, WaypointCam registers three entries.
		Assert.Equal(3, WaypointCam.waypoints.Length);
		float[] closest = { float.MaxValue, float.MaxValue };
		// Sixteen seconds at 60 frames per second, tracking the closest approach to each point.
		for (int i = 0; i < 60 * 16; i++)
		{
			EngineLoop.Step(1f / 60f);
			for (int w = 0; w < 2; w++) closest[w] = Mathf.Min(closest[w], Vector3.Distance(cam.transform.position, points[w]));
		}
		// It turns to the next waypoint once within magnitudeMax (10) of one.
		Assert.True(closest[0] < 10f);
		Assert.True(closest[1] < 10f);
	}

	[Fact]
	public void TestCameraTurnsWithTheArrowsAndModelChangerCyclesCarsOnClick()
	{
		GameObject cam = Make("TestCamera", typeof(JalvazoTestCamera));
		cam.SetActive(true);
		// One second of Horizontal at 1 yaws the camera 10°, and half a second of Vertical pitches
		// it up 5° (−5 on x). Up is checked too, so there is no roll.
		Input.SetAxis("Horizontal", 1f);
		Step(1f);
		Input.SetAxis("Horizontal", 0f);
		Input.SetAxis("Vertical", 1f);
		Step(0.5f);
		Quaternion expected = Quaternion.Euler(-5f, 10f, 0f);
		AssertNear(expected * Vector3.forward, cam.transform.forward);
		AssertNear(expected * Vector3.up, cam.transform.up);

		GameObject[] cars = { new GameObject("Red"), new GameObject("Blue"), new GameObject("Green") };
		cars[1].SetActive(false);
		cars[2].SetActive(false);
		GameObject changer = Make("Changer", typeof(ModelChanger), typeof(GUIText));
		changer.GetComponent<ModelChanger>().cars = cars;
		changer.GetComponent<ModelChanger>().carName = changer.GetComponent<GUIText>();
		changer.SetActive(true);
		List<string> shown = new List<string>();
		// Only the first car starts active. Each press, released on its own frame, moves to the
		// next car and wraps from Green back to Red, leaving exactly one car active with its name
		// shown.
		for (int i = 0; i < 3; i++)
		{
			Input.PressMouseButton(0);
			EngineLoop.Step(1f / 60f);
			Input.ReleaseMouseButton(0);
			EngineLoop.Step(1f / 60f);
			shown.Add(changer.GetComponent<GUIText>().text);
			Assert.Single(Array.FindAll(cars, c => c.activeSelf));
		}
		Assert.Equal(new[] { "Blue", "Green", "Red" }, shown);
	}

	[Fact]
	public void DeveloperSoundSwitchMutesOnlyTheListedUsers()
	{
		GameObject mine = Make("Listener", typeof(AudioListener), typeof(DisableSoundBasedOnComputerForDevelopers));
		// The first list holds the current user name, and the second holds one that differs by a
		// trailing character and must not match.
		mine.GetComponent<DisableSoundBasedOnComputerForDevelopers>().computerNamesToDisable = new[] { "someone", Environment.UserName };
		GameObject other = Make("Listener", typeof(AudioListener), typeof(DisableSoundBasedOnComputerForDevelopers));
		other.GetComponent<DisableSoundBasedOnComputerForDevelopers>().computerNamesToDisable = new[] { Environment.UserName + "x" };
		mine.SetActive(true);
		other.SetActive(true);

		Assert.False(mine.GetComponent<AudioListener>().enabled);
		Assert.True(other.GetComponent<AudioListener>().enabled);
	}

	[Fact]
	public void ScreenshotRendersItsCameraIntoATextureAndGivesTheCameraBack()
	{
		Camera camera = MainCamera();
		GameObject scaler = Make("Resolution", typeof(ScreenResolutionChanger));
		scaler.GetComponent<ScreenResolutionChanger>().renderMaterial = new Material(Shader.Find("Unlit/Texture"));
		// With enableOnAwake off, the changer does nothing at startup until Initialize is called
		// once the screenshot has its reference.
		scaler.GetComponent<ScreenResolutionChanger>().enableOnAwake = false;
		scaler.SetActive(true);
		Screenshot shot = camera.gameObject.AddComponent<Screenshot>();
		shot.screenResolution = scaler.GetComponent<ScreenResolutionChanger>();
		scaler.GetComponent<ScreenResolutionChanger>().Initialize();

		// The shot renders at full screen size, then puts the changer's texture back on the camera
		// and leaves no active render texture.
		Texture2D image = shot.TakeScreenShot();

		Assert.Equal(Screen.width, image.width);
		Assert.Equal(Screen.height, image.height);
		Assert.Same(scaler.GetComponent<ScreenResolutionChanger>().renderTexture, camera.targetTexture);
		Assert.Null(RenderTexture.active);
	}

	private static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
	{
		// Compares by distance against a 0.01 default, since rotated vectors rarely match exactly,
		// and prints both values on failure.
		Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", got " + actual);
	}
}

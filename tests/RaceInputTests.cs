/*
 * Checks, by stepping the engine loop, four things: how HUD touches become down, held and up
 * states, how tilt or a finger sets the sideways input, how the reticle caster aims its ray, and
 * how the alpha cut reveals. The two small behaviours below put a writer between two readers
 * within one frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RaceInputTests : EngineTest
{
	// Presses the main attack button from its Update on the second frame.
	private class Presser : MonoBehaviour
	{
		private void Update()
		{
			if (Time.frameCount == 2)
			{
				DRInput.Instance.SetTouch(DRButtonKey.MAIN_ATTACK, true);
			}
		}
	}

	private class DownRecorder : MonoBehaviour
	{
		public List<int> frames = new List<int>();

		private void Update()
		{
			if (DRInput.Instance.GetTouchDown(DRButtonKey.MAIN_ATTACK))
			{
				frames.Add(Time.frameCount);
			}
		}
	}

	[Fact]
	public void APressIsDownForTheWholeNextFrameWhoeverReadsItAndHeldUntilReleased()
	{
		GameObject go = new GameObject("Hud");
		// The presser sits between the two recorders, so the test shows whether a press made
		// mid-frame reaches readers later in that same frame.
		DownRecorder before = go.AddComponent<DownRecorder>();
		go.AddComponent<Presser>();
		DownRecorder after = go.AddComponent<DownRecorder>();
		Step(5f / 60f);
		// Both see the down only on frame 3: not in the frame of the press, and not again while
		// the key stays held.
		Assert.Equal(new[] { 3 }, before.frames);
		Assert.Equal(new[] { 3 }, after.frames);
		Assert.True(DRInput.Instance.GetTouch(DRButtonKey.MAIN_ATTACK));

		DRInput.Instance.SetTouch(DRButtonKey.MAIN_ATTACK, false);
		DRInput.Instance.SetTouch(DRButtonKey.MAIN_ATTACK, false);
		// The release, like the press, shows only from the next frame, and the up lasts just that
		// one frame.
		Assert.False(DRInput.Instance.GetTouchUp(DRButtonKey.MAIN_ATTACK));
		EngineLoop.Step(1f / 60f);
		Assert.True(DRInput.Instance.GetTouchUp(DRButtonKey.MAIN_ATTACK));
		Assert.False(DRInput.Instance.GetTouch(DRButtonKey.MAIN_ATTACK));
		EngineLoop.Step(1f / 60f);
		Assert.False(DRInput.Instance.GetTouchUp(DRButtonKey.MAIN_ATTACK));
		Assert.False(DRInput.Instance.GetTouchDown(DRButtonKey.PAUSE));
	}

	[Fact]
	public void TheSidewaysInputIsTheTiltFromTheCentreOrTheFingerWithTheFingerReticle()
	{
		// The tilt when the input is first made is its centre: 0.7 against a centre of 0.2 reads
		// 0.5, and re-centring at 0.7 reads 0.
		Input.SetAcceleration(new Vector3(0.2f, 0f, -1f));
		DRInput input = DRInput.Instance;
		Input.SetAcceleration(new Vector3(0.7f, 0f, -1f));
		Step(2f);
		Assert.Equal(0.5f, input.SmoothAccelerometerXorZ, 2);
		input.RefreshAccelerometerCenterPosition();
		Step(2f);
		Assert.Equal(0f, input.SmoothAccelerometerXorZ, 2);

		GameInitializer.Instance.GetActiveData().useFingerReticle = true;
		// With the finger reticle, a held finger a quarter of the width from the left, halfway
		// from centre to edge, reads -0.5; letting go reads 0 again.
		Input.SetMousePosition(new Vector3(Screen.width * 0.25f, 10f, 0f));
		Input.PressMouseButton(0);
		Step(2f);
		Assert.Equal(-0.5f, input.SmoothAccelerometerXorZ, 2);
		Input.ReleaseMouseButton(0);
		Step(2f);
		Assert.Equal(0f, input.SmoothAccelerometerXorZ, 2);
	}

	[Fact]
	public void TheReticleCasterShootsFromTheMainCameraThroughTheReticlesPointOnScreen()
	{
		GameObject main = new GameObject("Main Camera");
		main.tag = "MainCamera";
		Camera mainCamera = main.AddComponent<Camera>();
		GameObject hud = new GameObject("HUD Camera");
		hud.tag = "HudCamera";
		// The HUD camera sits far off, so only the reticle's place on the HUD screen, not its
		// world position, can bring the ray to the box at that viewport point.
		hud.transform.position = new Vector3(100f, 0f, 0f);
		Camera hudCamera = hud.AddComponent<Camera>();
		hudCamera.orthographic = true;
		BoxCollider ahead = new GameObject("Ahead").AddComponent<BoxCollider>();
		ahead.transform.position = new Vector3(0f, 0f, 10f);
		BoxCollider aside = new GameObject("Aside").AddComponent<BoxCollider>();
		aside.transform.position = mainCamera.ViewportToWorldPoint(new Vector3(0.8f, 0.3f, 10f));
		ReticleWeaponCaster reticle = new GameObject("Sight").AddComponent<ReticleWeaponCaster>();
		reticle.castMask = LayerMask.GetMask("Default");
		reticle.transform.position = hudCamera.ViewportToWorldPoint(new Vector3(0.8f, 0.3f, 1f));

		Assert.Same(aside, reticle.GetRaycastHit().collider);
		reticle.transform.position = hudCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 1f));
		Assert.Same(ahead, reticle.GetRaycastHit().collider);
		Assert.Null(reticle.GetRaycastHit(new Vector2(0f, 1f)).collider);
	}

	[Fact]
	public void TheAlphaCutRevealsOverItsDurationThenCallsBackOnce()
	{
		AlphaCutAnimation animation = new GameObject("VS").AddComponent<AlphaCutAnimation>();
		// It stays disabled until Setup gives it the material. Over 0.6 s the cutoff is half at
		// 0.3 s and zero by 0.8 s, with one callback and the behaviour disabled.
		animation.enabled = false;
		Material material = new Material((Shader)null);
		int calls = 0;
		animation.Setup(0.6f, material, () => calls++);
		animation.enabled = true;
		Step(0.3f);
		Assert.Equal(0.5f, material.GetFloat("_Cutoff"), 1);
		Step(0.5f);
		Assert.Equal(0f, material.GetFloat("_Cutoff"));
		Assert.Equal(1, calls);
		Assert.False(animation.enabled);
	}
}

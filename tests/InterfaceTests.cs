/*
 * Builds the game's UI widgets from bare game objects, runs them through the engine loop and
 * checks what they show. The widgets covered are the window stack and its back key, stat bars,
 * switches and buttons, the skills panel, the curve slider, the charge rings, and the power-up and
 * weapon reload widgets. Public fields are assigned directly, while others are filled by name
 * through Set and read back through Get. After wiring, each test activates the objects and then
 * advances time with Step, so tweens, coroutines and per-frame updates run before the asserts.
 * Several window steps read DRWindow's shared opened-window count.
 */
using System.Collections.Generic;
using GalsaTra;
using UnityEngine;
using Xunit;

public class InterfaceTests : EngineTest
{
	/// <summary>
	/// A concrete PowerUps with empty hooks, so the inherited timing (duration, Toggle, IsEnabled)
	/// can run without any gameplay effect.
	/// </summary>
	private class TimedPowerUp : PowerUps
	{
		protected override void Initialize() {}
		protected override void ToggleOn() {}
		protected override void ToggleOff() {}
	}

	/// <summary>
	/// Unity refuses to start a coroutine on an inactive object and stops one whose object is
	/// deactivated. Hosting the skills panel's Show elsewhere lets the test see the panel stop its
	/// own show rather than Unity stopping it.
	/// </summary>
	private class CoroutineHost : MonoBehaviour
	{
	}

	/// <summary>
	/// Builds an InfoPopup whose labels and cross button are filled by name, unlike ExitGamePopUp,
	/// whose fields are public.
	/// </summary>
	private static InfoPopup Info()
	{
		InfoPopup info = Make("Info").AddComponent<InfoPopup>();
		Set(info, "titleLbl", Child<UILabel>("Title"));
		Set(info, "descLbl", Child<UILabel>("Desc"));
		Set(info, "crossBtn", new GameObject("Cross"));
		return info;
	}

	private static ExitGamePopUp Exit()
	{
		ExitGamePopUp exit = Make("Exit").AddComponent<ExitGamePopUp>();
		exit.title = Child<UILabel>("Title");
		exit.description = Child<UILabel>("Desc");
		exit.exitBtn = new GameObject("ExitBtn");
		exit.returnBtn = new GameObject("ReturnBtn");
		exit.cross = new GameObject("Cross");
		return exit;
	}

	// Start hides every window, as the scene's popups wait hidden until opened.
	private static void Ready(params DRWindow[] windows)
	{
		// The windows are switched on so that their Start runs during the single 60 Hz frame that
		// follows. Every test opens its windows only after Ready.
		foreach (DRWindow w in windows)
		{
			w.gameObject.SetActive(true);
		}
		Step(1f / 60f);
	}

	private static void Press(KeyCode key)
	{
		// The key is held across exactly one frame, so update code reads it then and later Steps
		// do not see it again.
		Input.PressKey(key);
		Step(1f / 60f);
		Input.ReleaseKey(key);
	}

	[Fact]
	public void PopupsStackTheBackKeyClosesTheTopOneAndTheExitPopupQuits()
	{
		InfoPopup info = Info();
		ExitGamePopUp exit = Exit();
		Ready(info, exit);
		Assert.False(info.gameObject.activeSelf);

		// Opening exit on top of info hides info. Only the top window is visible, while both still
		// count as opened, giving 2.
		info.Setup("TITLE", "DESC");
		info.Open();
		exit.Open();
		Assert.False(info.gameObject.activeSelf);
		Assert.True(exit.gameObject.activeSelf);
		Assert.Equal("EXIT_GAME", exit.title.text);
		Assert.Equal(2, DRWindow.GetOpenedWindows());

		// Escape closes only the top window and shows the one beneath it, so the count goes from 2
		// to 1.
		Press(KeyCode.Escape);
		Assert.False(exit.gameObject.activeSelf);
		Assert.True(info.gameObject.activeSelf);
		Assert.Equal(1, DRWindow.GetOpenedWindows());
		// A window closed while hidden beneath another leaves the stack.
		exit.Open();
		// exit.Open brings the count back to 2, and closing the buried info drops it to 1 with
		// exit still on top.
		info.Close();
		Assert.Equal(1, DRWindow.GetOpenedWindows());

		exit.Open();
		// CloseAll empties the stack and hides every window, whether it is on top or buried.
		DRWindow.CloseAll();
		Assert.Equal(0, DRWindow.GetOpenedWindows());
		Assert.False(info.gameObject.activeSelf || exit.gameObject.activeSelf);

		exit.Open();
		// Return closes the popup without quitting. Only the exit button sets
		// Application.isQuitting.
		exit.returnBtn.SendMessage("OnClick");
		Assert.False(exit.gameObject.activeSelf);
		Assert.False(Application.isQuitting);
		exit.Open();
		exit.exitBtn.SendMessage("OnClick");
		Assert.True(Application.isQuitting);
	}

	[Fact]
	public void CloseButtonsAndParentsCloseWindowsOutsideTheStackToo()
	{
		InfoPopup info = Info();
		DefaultPopup popup = Make("Default").AddComponent<DefaultPopup>();
		popup.closeX = new GameObject("X");
		popup.closeButton = new GameObject("Close").AddComponent<UIButton>();
		SharePicturePopup child = Make("Child").AddComponent<SharePicturePopup>();
		child.parentWindow = popup;
		Ready(info, popup, child);

		// The child names popup as its parentWindow and opens without joining the stack, so the
		// count stays at 1 while both are visible.
		popup.Open();
		child.Open();
		Assert.Equal(1, DRWindow.GetOpenedWindows());
		Assert.True(popup.gameObject.activeSelf && child.gameObject.activeSelf);
		// Closing the parent through its close button closes the child too, and the stack becomes
		// empty.
		popup.closeButton.SendMessage("OnClick");
		Assert.False(popup.gameObject.activeSelf || child.gameObject.activeSelf);
		Assert.Equal(0, DRWindow.GetOpenedWindows());

		popup.Open();
		info.Open();
		// The cross is read back by name because InfoPopup's field was filled through Set.
		GameObject cross = Get<GameObject>(info, "crossBtn");
		// The cross closes only info, which was on top, so popup underneath stays open.
		cross.SendMessage("OnClick");
		Assert.True(popup.gameObject.activeSelf);
		popup.closeX.SendMessage("OnClick");
		Assert.Equal(0, DRWindow.GetOpenedWindows());
		// After reopening, the cross must hold one click handler, not two, and popup's closeX,
		// closed earlier, must hold none. Handlers are therefore not stacked across repeated
		// opens.
		info.Open();
		Assert.Null(UIEventListener.Get(popup.closeX).onClick);
		Assert.Single(UIEventListener.Get(cross).onClick.GetInvocationList());
	}

	/// <summary>
	/// Gives UI3DBar sprite-renderer bars and a text-mesh label. It is shared by the bars test and
	/// the skills panel test.
	/// </summary>
	private static UI3DBar Bar3D(GameObject go)
	{
		UI3DBar bar = go.AddComponent<UI3DBar>();
		bar.frontBar = Child<SpriteRenderer>("Front3D");
		bar.backBar = Child<SpriteRenderer>("Back3D");
		Set(bar, "statLbl", Child<EasyFontTextMesh>("Stat3D"));
		return bar;
	}

	[Fact]
	public void BarsShowTheirValueAsFillSizeOrText()
	{
		GameObject go = Make("Bars");
		UIBar bar = go.AddComponent<UIBar>();
		bar.frontBarSp = Child<UISprite>("Front");
		bar.frontBarSp.type = UIBasicSprite.Type.Filled;
		bar.backBarSp = Child<UISprite>("Back");
		Set(bar, "statLbl", Child<UILabel>("Stat"));
		UIFillBar fill = go.AddComponent<UIFillBar>();
		fill.frontBarSp = Child<UISprite>("Fill");
		UISizeBar size = go.AddComponent<UISizeBar>();
		size.frontBarSp = Child<UISprite>("Size");
		size.frontBarSp.width = 300;
		size.gradient = new Gradient { colorKeys = new[] { new GradientColorKey(Color.green, 0f), new GradientColorKey(Color.red, 1f) } };
		UI3DBar bar3d = Bar3D(go);
		go.SetActive(true);

		// SetupBar only starts an animation: right after it the fill is still 0, and one second
		// later the target values are reached.
		bar.SetupBar(0.6f, "SPEED");
		fill.SetupBar(0.3f);
		size.SetupBar(0.25f);
		bar3d.UpdateStatName("ARMOR");
		bar3d.UpdateStatValue(0.4f, 0.2f);
		Assert.Equal(0f, bar.frontBarSp.fillAmount);
		Step(1f);

		Assert.Equal(0.6f, bar.frontBarSp.fillAmount, 3);
		Assert.Equal("SPEED", Get<UILabel>(bar, "statLbl").text);
		Assert.Equal(0.3f, fill.frontBarSp.fillAmount, 3);
		// UISizeBar scales the width: 0.25 of 300 is 75.
		Assert.Equal(75, size.frontBarSp.width);
		// The gradient is sampled at 1 − 0.25 = 0.75, three quarters of the way from green to red.
		Assert.Equal(Color.Lerp(Color.green, Color.red, 0.75f), size.frontBarSp.color);
		// UI3DBar shows its value as the front bar's x scale, here 0.4.
		Assert.Equal(0.4f, bar3d.frontBar.transform.localScale.x, 3);
		Assert.Equal("ARMOR", Get<EasyFontTextMesh>(bar3d, "statLbl").Text);
	}

	[Fact]
	public void AWidthBarSpansAboveItsMinimumAndRestartsEmptyOnEnable()
	{
		GameObject go = Make("Bar");
		UIBar bar = go.AddComponent<UIBar>();
		bar.frontBarSp = Child<UISprite>("Front");
		bar.backBarSp = Child<UISprite>("Back");
		bar.backBarSp.width = 200;
		go.SetActive(true);
		// Enabling starts the front bar at width 0.
		Assert.Equal(0, bar.frontBarSp.width);

		// With a back bar of 200, the width is a minimum of 2 plus the value times the 198 above
		// it: 2 + 0.5 × 198 = 101.
		bar.UpdateStatValue(0.5f, false);
		Step(0.1f);
		Assert.Equal(2 + 99, bar.frontBarSp.width);
		// Turning the object off and on empties the bar again, even after a value was shown.
		go.SetActive(false);
		go.SetActive(true);
		Assert.Equal(0, bar.frontBarSp.width);
	}

	[Fact]
	public void SwitchesAndButtonsShowTheirState()
	{
		GameObject sw = Make("Switch");
		UISwitch uiSwitch = sw.AddComponent<UISwitch>();
		UISprite background = Child<UISprite>("Bg");
		UISprite thumb = Child<UISprite>("Thumb");
		Set(uiSwitch, "backgroundSp", background);
		Set(uiSwitch, "thumbSp", thumb);
		bool told = false;
		// The handler stores the state it is given, so told follows each change.
		uiSwitch.onSwitchChange += (s, on) => told = on;
		sw.SetActive(true);

		// Clicks go to the background sprite, not to the switch object. 0.2 s is enough for the
		// thumb to reach onPosition and onColor.
		background.gameObject.SendMessage("OnClick");
		Step(0.2f);
		Assert.True(uiSwitch.value && told);
		Assert.Equal(uiSwitch.onPosition, thumb.transform.localPosition);
		Assert.Equal(uiSwitch.onColor, thumb.color);
		background.gameObject.SendMessage("OnClick");
		Step(0.2f);
		Assert.False(uiSwitch.value || told);
		Assert.Equal(uiSwitch.offPosition, thumb.transform.localPosition);

		GameObject pressGo = Make("Press");
		DoubleSpriteButton press = pressGo.AddComponent<DoubleSpriteButton>();
		press.touchedSp = Child<UISprite>("Touched");
		pressGo.SetActive(true);
		Assert.False(press.touchedSp.gameObject.activeSelf);
		// The touched sprite is hidden until pressed, shown at full alpha while held, and hidden
		// again on release.
		pressGo.SendMessage("OnPress", true);
		Step(0.2f);
		Assert.True(press.touchedSp.gameObject.activeSelf);
		Assert.Equal(1f, press.touchedSp.alpha);
		pressGo.SendMessage("OnPress", false);
		Step(0.2f);
		Assert.False(press.touchedSp.gameObject.activeSelf);

		GameObject lowerGo = Make("Lower");
		LowerButton lower = lowerGo.AddComponent<LowerButton>();
		lower.buttonBehaviour = LowerButton.ButtonBehaviour.SELECT;
		UISprite lowerBg = Child<UISprite>("LowerBg");
		UISprite light = Child<UISprite>("Light");
		Set(lower, "background", lowerBg);
		Set(lower, "buttonLight", light);
		lowerGo.SetActive(true);
		// In the off state the light shows light_off and the background is hidden. RED is the
		// light used once the button is on.
		lower.Initialize(false, LowerButton.LowerLight.RED, LowerButton.LowerLight.NONE);
		Assert.Equal("light_off", light.spriteName);
		Assert.False(lowerBg.gameObject.activeSelf);
		// In SELECT mode a click turns the button on: the light takes the on colour and the
		// background shows at half alpha.
		lowerGo.SendMessage("OnClick");
		Step(0.2f);
		Assert.Equal("light_red", light.spriteName);
		Assert.Equal(0.5f, lowerBg.alpha);
		// While the button is on, a colour change repaints the light at once, without a Step.
		lower.ChangeOnOffColor(LowerButton.LowerLight.BLUE, LowerButton.LowerLight.NONE);
		Assert.Equal("light_blue", light.spriteName);
	}

	[Fact]
	public void HidingTheSkillsPanelStopsItsShow()
	{
		GameObject go = Make("Skills");
		CarSkillsDetailController skills = go.AddComponent<CarSkillsDetailController>();
		Set(skills, "upperLbl", go.AddComponent<EasyFontTextMesh>());
		UI3DBar[] stats = new UI3DBar[3];
		// The three bars are stored by name as stat0, stat1 and stat2.
		for (int i = 0; i < 3; i++)
		{
			GameObject stat = Make("Stat" + i);
			stats[i] = Bar3D(stat);
			Set(skills, "stat" + i, stats[i]);
		}
		// After its first frame the panel has hidden itself.
		go.SetActive(true);
		Step(1f / 60f);
		Assert.False(go.activeSelf);

		// Toggle with 0 shows the panel at once, and by 0.8 s Show has revealed the first stat.
		skills.Toggle(true, 0f);
		new GameObject("Menu").AddComponent<CoroutineHost>().StartCoroutine(skills.Show("SKILLS", "A", 0.5f, "B", 0.5f, "C", 0.5f, 1f));
		Step(0.8f);
		Assert.True(stats[0].gameObject.activeSelf);
		// Hiding the panel mid-show stops the rest: a second later the panel is off and stats 1
		// and 2 never appeared.
		skills.Toggle(false, 0f);
		Step(1f);
		Assert.False(go.activeSelf);
		Assert.False(stats[1].gameObject.activeSelf || stats[2].gameObject.activeSelf);
	}

	private static CurveSlider Slider()
	{
		GameObject go = Make("Curve");
		CurveSlider slider = go.AddComponent<CurveSlider>();
		slider.goodZoneSp = Child<UISprite>("Good");
		slider.normalZoneSp = Child<UISprite>("Normal");
		slider.badZoneSp = Child<UISprite>("Bad");
		slider.badZoneSp.width = 500;
		slider.arrowSp = Child<UISprite>("Arrow");
		slider.totalScoreLbl = Child<UILabel>("Total");
		slider.totalScoreLbl.text = "0";
		slider.addScore = Child<UILabel>("Add");
		slider.addScore.gameObject.AddComponent<TweenAlpha>();
		slider.addScore.gameObject.AddComponent<TweenPosition>();
		// Over the 500-wide bad zone, limits of 0.2 and 0.5 give a good zone of 100 and a normal
		// zone of 250.
		slider.Setup(0f, 0.2f, 0.5f, null);
		return slider;
	}

	[Fact]
	public void TheCurveSliderGradesTheArrowAndMovesItsZones()
	{
		CurveSlider slider = Slider();
		Assert.Equal(100, slider.goodZoneSp.width);
		Assert.Equal(250, slider.normalZoneSp.width);

		// 0.1 lies inside the good limit, so the arrow is green. 0.2 and 0.5 show yellow and red,
		// so a value equal to a zone's limit counts as the next zone.
		slider.UpdateArrow(0.1f);
		Step(1f / 60f);
		Assert.Equal(Color.green, slider.arrowSp.color);
		slider.UpdateArrow(0.2f);
		Step(1f / 60f);
		Assert.Equal(Color.yellow, slider.arrowSp.color);
		slider.UpdateArrow(0.5f);
		Step(1f / 60f);
		Assert.Equal(Color.red, slider.arrowSp.color);
		// The added score is summed onto the "0" total set in Slider.
		slider.ShowCurveSliderAddScore(0.37f);
		Assert.Equal("+3", slider.addScore.text);
		Assert.Equal("3", slider.totalScoreLbl.text);
		Assert.Equal(Color.red, slider.addScore.color);

		// Four seconds of updates at 1 move the zones until the good zone sits at x 200 and the
		// normal zone at 125. The arrow, still at 0.5, is then in the good zone and turns green.
		for (int i = 0; i < 240; i++)
		{
			slider.UpdateZonesPosition(1f);
			Step(1f / 60f);
		}
		Assert.Equal(200f, slider.goodZoneSp.transform.localPosition.x, 0);
		Assert.Equal(125f, slider.normalZoneSp.transform.localPosition.x, 0);
		Assert.Equal(Color.green, slider.arrowSp.color);
	}

	[Fact]
	public void TheChargeRingsGradeAPressByItsTiming()
	{
		Camera hud = Child<Camera>("Hud");
		hud.tag = "HudCamera";
		Camera main = Child<Camera>("Main");
		main.tag = "MainCamera";
		Color fail = Color.red, good = Color.yellow, excellent = Color.green;
		// A linear easing keeps scale proportional to progress, so the scales below can be worked
		// out by hand.
		AnimationCurve linear = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));

		GameObject ringGo = Make("Ring");
		ChargeQTE ring = ringGo.AddComponent<ChargeQTE>();
		ring.innerCircle = Child<UISprite>("Inner");
		ring.outerCircle = Child<UISprite>("Outer");
		ring.failColor = fail;
		ring.goodColor = good;
		ring.excellentColor = excellent;
		ring.maxScale = Vector3.one * 2f;
		ring.minScale = Vector3.one;
		ring.easing = linear;
		ringGo.SetActive(true);
		// The ring hides itself as soon as it is enabled, with no Step needed.
		Assert.False(ringGo.activeSelf);

		ring.Initialize(0.3f, 0.6f, 0.8f, 1f, Vector3.zero);
		Assert.Equal(fail, ring.outerCircle.color);
		// The inner circle marks where the outer ring will be at the excellent time. Going from
		// max 2 to min 1 linearly, the scale at 0.6 is 2 − 0.6 = 1.4.
		Assert.Equal(1.4f, ring.innerCircle.transform.localScale.x, 3);
		// 0.4 lies between 0.3 and 0.6, so it is good. At 0.6 it is excellent, and the outer
		// ring's scale equals the inner one. 0.9 is past 0.8 and fails.
		ring.Refresh(0.4f);
		Assert.Equal(good, ring.outerCircle.color);
		ring.Refresh(0.6f);
		Assert.Equal(excellent, ring.outerCircle.color);
		Assert.Equal(ring.innerCircle.transform.localScale.x, ring.outerCircle.transform.localScale.x, 3);
		ring.Refresh(0.9f);
		Assert.Equal(fail, ring.outerCircle.color);

		GameObject pairGo = Make("Pair");
		ChargeQTE2 pair = pairGo.AddComponent<ChargeQTE2>();
		pair.leftCircle = Child<UISprite>("Left");
		pair.rightCircle = Child<UISprite>("Right");
		pair.failColor = fail;
		pair.goodColor = good;
		pair.excellentColor = excellent;
		pair.easing = linear;
		pairGo.SetActive(true);
		// The pair is placed 10 units in front of the main camera, and the last argument −1
		// mirrors it on x.
		pair.Initialize(0.3f, 0.6f, 0.8f, main.transform.position + Vector3.forward * 10f, -1f);
		Assert.Equal(-90f, pair.leftCircle.transform.localPosition.x, 3);
		Assert.Equal(-1f, pairGo.transform.localScale.x);
		// At 0.6 the right circle has reached the middle (x 0) and the grade is excellent. At 0.8,
		// the upper limit, it already fails.
		pair.Refresh(0.6f);
		Assert.Equal(excellent, pair.leftCircle.color);
		Assert.Equal(0f, pair.rightCircle.transform.localPosition.x, 3);
		pair.Refresh(0.8f);
		Assert.Equal(fail, pair.rightCircle.color);
		// Disable takes effect over time, and the object is off within 0.3 s.
		pair.Disable();
		Step(0.3f);
		Assert.False(pairGo.activeSelf);
	}

	[Fact]
	public void PowerUpWidgetsFillWithTheRemainingTime()
	{
		GameObject powerGo = Make("PowerUp");
		TimedPowerUp powerUp = powerGo.AddComponent<TimedPowerUp>();
		powerUp.duration = 2f;
		powerGo.SetActive(true);

		GameObject hud = Make("Hud");
		PowerUpReload reload = hud.AddComponent<PowerUpReload>();
		reload.reloadBar = hud.AddComponent<UIFillBar>();
		reload.reloadBar.frontBarSp = Child<UISprite>("Bar");
		reload.reloadingColor = Color.cyan;
		PowerUpButtonCircle button = hud.AddComponent<PowerUpButtonCircle>();
		button.circle = Child<UISprite>("Circle");
		BoxCollider box = hud.AddComponent<BoxCollider>();
		reload.Initialize(powerUp);
		hud.SetActive(true);
		Step(1f / 60f);
		Assert.Equal(Color.cyan, reload.reloadBar.frontBarSp.color);

		// The power-up lasts 2 s. At 0.5 s the reload bar shows the 0.75 still remaining and the
		// circle shows the 0.25 used. The button's collider stays off until the power-up ends.
		powerUp.Toggle(true);
		button.PowerUpUsed(powerUp);
		Assert.False(box.enabled);
		Step(0.5f);
		Assert.Equal(0.75f, reload.reloadBar.frontBarSp.fillAmount, 2);
		Assert.Equal(0.25f, button.circle.fillAmount, 2);
		// At 2.1 s the power-up is off, the circle is full and the collider is back on.
		Step(1.6f);
		Assert.False(powerUp.IsEnabled());
		Assert.Equal(1f, button.circle.fillAmount);
		Assert.True(box.enabled);
	}

	// An instant gun of two rounds whose caster hits nothing.
	private static Weapon Gun()
	{
		GameObject go = Make("Gun");
		Weapon weapon = go.AddComponent<Weapon>();
		weapon.targetCaster = go.AddComponent<WeaponTargetCaster>();
		weapon.goToCollisionPoint = true;
		weapon.instant = true;
		weapon.shootPoint = go.transform;
		weapon.shootParticles = Child<ParticleSystem>("Muzzle");
		// Two rounds, a 1 s reload and no fire delay let two shots on consecutive frames empty the
		// magazine.
		weapon.magazineCapacity = 2;
		weapon.reloadTime = 1f;
		weapon.fireRate = 0f;
		go.SetActive(true);
		return weapon;
	}

	private static UIFillBar FillBar()
	{
		UIFillBar bar = Child<UIFillBar>("Reload");
		bar.frontBarSp = Child<UISprite>("Fill");
		return bar;
	}

	[Fact]
	public void WeaponWidgetsFillWithTheReloadAndTheToggleSwitchesWeapons()
	{
		Weapon primary = Gun();
		Weapon secondary = Gun();
		GameObject hud = Make("Hud");
		ReloadingCircle circle = hud.AddComponent<ReloadingCircle>();
		circle.reloadBar = FillBar();
		circle.ammo = Child<UILabel>("Ammo");
		circle.reloadKey = "RELOADING";
		circle.normalColor = Color.white;
		circle.reloadingColor = Color.red;
		ReloadingSecondary second = hud.AddComponent<ReloadingSecondary>();
		second.reloadBar = FillBar();
		second.icon = Child<UISprite>("Icon");
		second.normalColor = Color.white;
		second.reloadingColor = Color.red;
		WeaponToggle toggle = hud.AddComponent<WeaponToggle>();
		toggle.toggleButton = Child<UIEventListener>("Toggle");
		toggle.toggleIcon = new GameObject("ToggleIcon").transform;
		toggle.toggleXDisplacement = 40f;
		toggle.primaryWeaponSprite = Child<UISprite>("Primary");
		toggle.secondaryWeaponSprite = Child<UISprite>("Secondary");
		hud.SetActive(true);
		Step(1f / 60f);

		circle.Initialize(primary);
		second.Initialize(secondary);
		// At the start the icon sits 40 units down and the primary sprite is dimmed to 0.2. A
		// click moves the icon to 0 and swaps which sprite is dimmed.
		toggle.Initialize(primary, secondary, false);
		Assert.Equal(Vector3.down * 40f, toggle.toggleIcon.localPosition);
		Assert.Equal(0.2f, toggle.primaryWeaponSprite.alpha);
		toggle.toggleButton.gameObject.SendMessage("OnClick");
		Assert.Equal(Vector3.zero, toggle.toggleIcon.localPosition);
		Assert.Equal(0.2f, toggle.secondaryWeaponSprite.alpha);
		Assert.Equal(1f, toggle.primaryWeaponSprite.alpha);

		// One shot leaves 1 round and no reload bar.
		primary.PressTrigger();
		Step(1f / 60f);
		Assert.Equal("1", circle.ammo.text);
		Assert.False(circle.reloadBar.gameObject.activeSelf);
		// The second shot empties the magazine and starts a 1 s reload, and the secondary is
		// forced to reload alongside it.
		primary.PressTrigger();
		Step(1f / 60f);
		secondary.ForceReloading();
		Step(0.5f);
		Assert.Equal("RELOADING", circle.ammo.text);
		Assert.True(circle.reloadBar.gameObject.activeSelf);
		Assert.Equal(Color.red, circle.reloadBar.frontBarSp.color);
		Assert.Equal(Color.red, second.reloadBar.frontBarSp.color);
		// Half a second in, all four fills read 0.5, so the toggle's weapon sprites also fill with
		// their weapon's reload.
		foreach (UISprite fill in new[] { circle.reloadBar.frontBarSp, second.reloadBar.frontBarSp, toggle.primaryWeaponSprite, toggle.secondaryWeaponSprite })
		{
			Assert.Equal(0.5f, fill.fillAmount, 2);
		}
		// At 1.1 s both reloads are done: 2 rounds, the bar hidden and the colours white again.
		Step(0.6f);
		Assert.Equal("2", circle.ammo.text);
		Assert.False(circle.reloadBar.gameObject.activeSelf);
		Assert.Equal(Color.white, circle.ammo.color);
		Assert.Equal(Color.white, second.reloadBar.frontBarSp.color);
	}

	[Fact]
	public void TheTextAdapterSetsAndReadsItsTextMesh()
	{
		GameObject go = Make("Text");
		TextMesh mesh = go.AddComponent<TextMesh>();
		TextAdapter adapter = go.AddComponent<Unity3DTextAdapter>();
		go.SetActive(true);

		adapter.SetText("LAP 2");
		adapter.SetTextScale(new Vector2(0.3f, 0.9f));
		Assert.Equal("LAP 2", mesh.text);
		Assert.Equal("LAP 2", adapter.GetText());
		// The scale is read back from x on both axes, so (0.3, 0.9) returns as (0.3, 0.3).
		Assert.Equal(new Vector2(0.3f, 0.3f), adapter.GetTextScale());
	}
}

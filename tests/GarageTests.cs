using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The garage and the shops: cars, tiers, part upgrades, skins and colours, copilots, the in-app shop and the
// power-up shop, through the game's own scripts. The menu scene is not written: a test builds the menu
// script as the scene wakes it (disabled, so that its Start, which builds every screen, is left out) and
// the screens (FSM states) the job runs on.
public class GarageTests : EngineTest
{

	// The celebration after a purchase, a camera show, is left out.
	private class NoCelebration : MainMenu.CarBoughtState
	{
		public override void Init() {}
		public override void Enter(Hashtable _parameters) {}
		public override void Exit(FSM.FSMState _nextState) {}
	}

	private const string PACK = "com.game.coins1";
	private const string TANK = "com.game.tank";

	private MainMenu menu;
	private NotificationController notes;
	private UpgradeCarController upgrades;

	private static DRSaveGame WithCar(string car)
	{
		DRSaveGame save = Boot();
		save.BuyCar(car);
		save.EquipCar(car);
		return save;
	}

	// What the scene gives a script: each of its empty object, transform and component fields (but
	// windows and state machines), or only the named ones, gets a child of that name holding it, with a
	// widget for the menu's fades; a component made so gets its own fields filled the same way.
	private static void Fill(object target, Transform parent, int depth = 0, params string[] only)
	{
		for (Type t = target.GetType(); t != null && t.Assembly == typeof(MainMenu).Assembly; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type type = f.FieldType;
				bool scene = f.IsPublic ? !f.IsDefined(typeof(NonSerializedAttribute), false) : f.IsDefined(typeof(SerializeField), false);
				bool component = typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !typeof(DRWindow).IsAssignableFrom(type) && type != typeof(FSM);
				if (!scene || !(component || type == typeof(GameObject)) || f.GetValue(target) as UnityEngine.Object != null || only.Length > 0 && Array.IndexOf(only, f.Name) < 0)
					continue;
				GameObject go = Make(f.Name);
				go.transform.parent = parent;
				if (!typeof(UIRect).IsAssignableFrom(type)) go.AddComponent<UIWidget>();
				Component c = type == typeof(GameObject) || type == typeof(Transform) ? go.transform : go.AddComponent(type);
				if (depth < 2) Fill(c, go.transform, depth + 1);
				f.SetValue(target, type == typeof(GameObject) ? go : (object)c);
				go.SetActive(true);
			}
		}
	}

	// An object with the components, their scene fields filled; under a parent it is active (and
	// wakes with its parent), else inactive.
	private static GameObject Build(string name, Transform parent, params Type[] components)
	{
		GameObject go = Make(name, components);
		go.transform.parent = parent;
		foreach (Type type in components) Fill(go.GetComponent(type), go.transform);
		if (parent != null) go.SetActive(true);
		return go;
	}

	private static void Click(GameObject button)
	{
		button.SendMessage("OnClick");
	}

	// The menu scene's script with the parts it looks up on waking: the camera rig, the music player and
	// the tutorial.
	private static MainMenu Menu()
	{
		GameObject rig = Make("Camera Rig", typeof(MenuCameraController), typeof(MenuCameraTraveller), typeof(OrbitalCamera), typeof(CamNoise), typeof(CameraFade));
		MenuCameraController cameras = rig.GetComponent<MenuCameraController>();
		cameras.traveller = rig.GetComponent<MenuCameraTraveller>();
		cameras.orbital = rig.GetComponent<OrbitalCamera>();
		cameras.noise = rig.GetComponent<CamNoise>();
		cameras.fade = rig.GetComponent<CameraFade>();
		GameObject cam = new GameObject("Main Camera", typeof(Camera));
		cam.tag = "MainCamera";
		cam.transform.parent = rig.transform;
		cameras.cam = cam.GetComponent<Camera>();
		rig.SetActive(true);
		Make("Music", typeof(AudioSource), typeof(MusicManager)).SetActive(true);
		Tutorial();
		GameObject go = Build("Menu", null, typeof(MainMenu));
		MainMenu menu = go.GetComponent<MainMenu>();
		menu.enabled = false;
		// The lower bar's slide, which Start sets up.
		menu.lowerBar.gameObject.AddComponent<HOTweenPosition>().Setup(Vector3.zero, Vector3.down * 400f, Holoville.HOTween.EaseType.Linear, 0.5f);
		go.SetActive(true);
		menu.Fsm = FSM.CreateFSM(menu);
		return menu;
	}

	// The tutorial, passed.
	private static void Tutorial()
	{
		TutorialManager.Instance.activeStage = TutorialManager.Stages.ENDED;
	}

	private T Popup<T>() where T : DRWindow
	{
		return Build(typeof(T).Name, menu.transform, typeof(T)).GetComponent<T>();
	}

	// A scroll view with its grid, as the screens' button lists are laid out.
	private static GameObject Grid(Transform screen, out UIScrollView view)
	{
		view = Build("Scroll", screen, typeof(UIScrollView), typeof(UIWidget)).GetComponent<UIScrollView>();
		return Build("Grid", view.transform, typeof(UIWrapContent), typeof(UICenterOnChild));
	}

	// The garage: the menu with its car, upgrade and customize screens, their popups and the notifications
	// bar.
	private void Garage()
	{
		menu = Menu();
		notes = Build("Notifications", menu.transform, typeof(NotificationController)).GetComponent<NotificationController>();
		menu.infoPopup = Popup<InfoPopup>();
		menu.buyUsingOtherMoneyPopup = Popup<BuyUsingOtherMoneyPopup>();
		menu.upgradeTierPopup = Popup<UpgradeTierPopup>();

		GameObject screen = Build("Select Car", menu.transform);
		MainMenu.SelectCarState cars = new MainMenu.SelectCarState();
		GameObject grid = Grid(screen.transform, out cars.scrollView);
		cars.carBtnPrefab = Build("Car Btn", grid.transform, typeof(LowerButton), typeof(OfferButton));
		Build("Car Name Lbl", cars.carBtnPrefab.transform, typeof(UILabel));
		Fill(cars, screen.transform);
		foreach (GameObject tab in new[] { cars.carTabBtn, cars.weapon1TabBtn, cars.weapon2TabBtn }) tab.AddComponent<UITransformFollower>();
		menu.selectCarState = cars;

		screen = Build("Upgrade", menu.transform, typeof(UpgradeCarController), typeof(UIGrid));
		MainMenu.UpgradeCarState upgrade = new MainMenu.UpgradeCarState();
		upgrades = screen.GetComponent<UpgradeCarController>();
		List<UpgradeCarController.SpecObj> specs = new List<UpgradeCarController.SpecObj>();
		foreach (CarSpecs.SpecType type in new[] { CarSpecs.SpecType.PRIMARY_WEAPON, CarSpecs.SpecType.ENGINE })
		{
			GameObject button = Build(type + " Btn", screen.transform, typeof(SpecButton), typeof(LowerButton), typeof(OfferButton), typeof(UpgradeAvailability));
			button.GetComponent<SpecButton>().specType = type;
			specs.Add(new UpgradeCarController.SpecObj { type = type, button = button, spriteName = type.ToString() });
		}
		upgrades.specObjs = specs.ToArray();
		Set(upgrade, "upgradeCarController", upgrades);
		Set(upgrade, "upgradeNowPopup", Popup<UpgradeNowPopup>());
		upgrade.upgradeCopilotBtn = Build("Copilot Btn", screen.transform, typeof(LowerButton));
		Fill(upgrade, screen.transform);
		menu.upgradeCarState = upgrade;

		screen = Build("Customize", menu.transform);
		MainMenu.CustomizeCarState customize = new MainMenu.CustomizeCarState();
		UIScrollView view;
		grid = Grid(screen.transform, out view);
		Set(customize, "scrollView", view);
		customize.skinBtns = new List<LowerButton>();
		List<SkinColorButton> colors = new List<SkinColorButton>();
		for (int i = 0; i < 4; i++)
		{
			customize.skinBtns.Add(Build("Skin " + i + " Btn", grid.transform, typeof(LowerButton), typeof(OfferButton)).GetComponent<LowerButton>());
			colors.Add(Build("Color " + i + " Btn", screen.transform, typeof(SkinColorButton)).GetComponent<SkinColorButton>());
		}
		customize.colorBtns = colors.ToArray();
		Fill(customize, screen.transform);
		menu.customizeCarState = customize;
		menu.carBoughtState = new NoCelebration();
		EngineLoop.Step(1f / 60f);
		menu.Fsm.AddFSMState(cars, upgrade, customize, menu.carBoughtState);
	}

	// The copilot screen: a button per copilot, the hire and weapon tabs and the bars.
	private MainMenu.SelectCopilotState Copilots()
	{
		GameObject screen = Make("Copilots");
		screen.transform.parent = menu.transform;
		MainMenu.SelectCopilotState copilots = new MainMenu.SelectCopilotState();
		UIScrollView view;
		GameObject grid = Grid(screen.transform, out view);
		Set(copilots, "scrollView", view);
		GameObject button = Build("Copilot Btn", grid.transform, typeof(LowerButton));
		Build("Copilot Name Lbl", button.transform, typeof(UILabel));
		Set(copilots, "copilotBtnPrefab", button);
		copilots.copilotTab = Build("Copilot Tab", screen.transform, typeof(DoubleSpriteButton));
		copilots.weapon1Tab = Build("Weapon 1 Tab", screen.transform, typeof(DoubleSpriteButton));
		copilots.weapon2Tab = Build("Weapon 2 Tab", screen.transform, typeof(DoubleSpriteButton));
		copilots.weapon1Glow = Build("Weapon 1 Glow", screen.transform, typeof(TweenAlpha));
		copilots.weapon2Glow = Build("Weapon 2 Glow", screen.transform, typeof(TweenAlpha));
		Fill(copilots, screen.transform);
		screen.SetActive(true);
		menu.selectCopilotState = copilots;
		menu.Fsm.AddFSMState(copilots);
		return copilots;
	}

	private GameObject CarButton(string car)
	{
		return menu.selectCarState.carBtns.Find(b => b.name == car);
	}

	// The in-app shop of the menu, with a coin pack and the fuel tank, its window, restore button and
	// message.
	private static DRBravoShop Shop()
	{
		GameObject go = Make("Shop", typeof(DRBravoShop));
		DRBravoShop shop = go.GetComponent<DRBravoShop>();
		shop.items = new[] { Product("_shopItem_0", PACK), Product("FuelUpgrade", TANK) };
		GameObject window = Make("Window", typeof(BravoShopPopUp));
		window.transform.parent = go.transform;
		shop.popUp = window.GetComponent<BravoShopPopUp>();
		shop.popUp.closeButton = Build("Close", window.transform, typeof(UIEventListener)).GetComponent<UIEventListener>();
		GameObject restore = Build("Restore", window.transform, typeof(UIEventListener), typeof(BravoShopRestoreButton));
		shop.restoreButton = restore.GetComponent<BravoShopRestoreButton>();
		shop.restoreButton.restoreButton = restore.GetComponent<UIEventListener>();
		shop.messagePopUp = Build("Message", go.transform, typeof(BravoShopMessagePopUp)).GetComponent<BravoShopMessagePopUp>();
		go.SetActive(true);
		return shop;
	}

	private static BravoShopItem Product(string name, string id)
	{
		BravoShopItem item = Make(name, typeof(BravoShopItem)).GetComponent<BravoShopItem>();
		item.inGameItemName = name;
		item.googleProductId = id;
		item.consumable = name != "FuelUpgrade";
		return item;
	}

	private static Task<TaskTypes> Delivery(CarSpecs.SpecType type)
	{
		return Blackboard.taskManager.GetFirstActiveTask(Blackboard.carBuilder.FindCar(Blackboard.saveGame.currentCar), (TaskTypes)(int)type);
	}

	// ---- cars ----

	[Fact]
	public void BuyingACarWithCashAddsItToTheOwnedCarsAndEquipsIt()
	{
		DRSaveGame save = Boot();
		Garage();
		menu.Fsm.ChangeState(menu.selectCarState);
		Click(CarButton("roadster"));
		Step(0.6f);
		Assert.Equal("roadster", menu.GetCar().name);
		Assert.Equal("5,000", Get<UILabel>(menu.selectCarState, "cashLbl").text);
		Assert.Equal("50", Get<UILabel>(menu.selectCarState, "goldLbl").text);

		Click(menu.selectCarState.leftBtn);
		Assert.Equal(95000, save.cash);
		Assert.Equal(new[] { "roadster" }, save.cars);
		Assert.Equal("roadster", save.currentCar);
		Assert.Same(menu.carBoughtState, menu.Fsm.GetCurrentState());
	}

	[Fact]
	public void ACarIsBoughtWithGoldAtItsOfferOrWithTheOtherMoneyAndRefusedWithoutEnough()
	{
		DRSaveGame save = Boot();
		save.ModifyMoney(150, false);
		save.StartNewCampaign("Campaign");
		save.UnlockNextSeason("Campaign");
		DRBravoShop shop = Shop();
		Garage();
		menu.Fsm.ChangeState(menu.selectCarState);
		Click(CarButton("brawler"));
		Step(0.6f);
		Assert.Equal("112", Get<UILabel>(menu.selectCarState, "goldLbl").text);
		Assert.Equal("150", Get<UILabel>(menu.selectCarState, "prevGoldLbl").text);
		Click(menu.selectCarState.rightBtn);
		Assert.Equal(38, save.gold);
		Assert.Equal("brawler", save.currentCar);
		Assert.False(save.isOfferAvailable("CAR_brawler_NONE"));

		Blackboard.Instance.ModifyMoney(5000 - save.cash, true);
		menu.Fsm.ChangeState(menu.selectCarState);
		Click(CarButton("roadster"));
		Step(0.6f);
		Click(menu.selectCarState.rightBtn);
		Assert.False(save.IsCarOwned("roadster"));
		Click(Get<GameObject>(menu.buyUsingOtherMoneyPopup, "buyBtn"));
		Assert.Equal(0, save.cash);
		Assert.Equal("roadster", save.currentCar);

		menu.Fsm.ChangeState(menu.selectCarState);
		Click(CarButton("warden"));
		Step(0.6f);
		Click(menu.selectCarState.leftBtn);
		Assert.Equal("Buy Car", shop.ContextWhereOpened);
		Assert.False(save.IsCarOwned("warden"));
		Assert.Equal(38, save.gold);
	}

	[Fact]
	public void AFreeCarTicketBuysTheCarWithoutMoneyAndAnOwnedCarIsOnlySelected()
	{
		DRSaveGame save = WithCar("roadster");
		save.freeCars = 1;
		Garage();
		menu.Fsm.ChangeState(menu.selectCarState);
		Step(0.6f);
		Click(CarButton("brawler"));
		Step(0.6f);
		UILabel floating = Get<UILabel>(menu.selectCarState, "rightLbl");
		Assert.Equal("_FREE_CAR", floating.text);
		Assert.False(menu.selectCarState.leftBtn.activeSelf);
		Click(floating.gameObject);
		Assert.Equal(0, save.freeCars);
		Assert.Equal(100000, save.cash);
		Assert.Equal("brawler", save.currentCar);

		menu.Fsm.ChangeState(menu.selectCarState);
		Click(CarButton("roadster"));
		Step(0.6f);
		Assert.Equal("_SELECT", floating.text);
		Click(floating.gameObject);
		Assert.Equal("roadster", save.currentCar);
		Assert.Equal(new[] { "roadster", "brawler" }, save.cars);
		Assert.Same(menu.selectCarState, menu.Fsm.GetCurrentState());
	}

	[Fact]
	public void TheTierUpgradeIsBoughtFromTheUpgradeScreenAndResetsTheParts()
	{
		DRSaveGame save = WithCar("roadster");
		save.carsUpgrades["roadster"]["ENGINE"] = 2;
		save.StartNewCampaign("Campaign");
		save.UnlockNextSeason("Campaign");
		Blackboard.Instance.ModifyMoney(10000 - save.cash, true);
		save.ModifyMoney(200, false);
		DRBravoShop shop = Shop();
		Garage();
		menu.Fsm.ChangeState(menu.upgradeCarState);
		Step(0.6f);
		Assert.True(upgrades.upgradeTierBtn.activeSelf);
		UpgradeTierPopup tier = (UpgradeTierPopup)menu.upgradeTierPopup;
		Click(upgrades.upgradeTierBtn);
		Assert.Equal("20,000", Get<UILabel>(tier, "cashLbl").text);
		Click(Get<GameObject>(tier, "cashBtn"));
		Assert.False(tier.gameObject.activeSelf);
		Assert.Equal("Buy Upgrade", shop.ContextWhereOpened);
		Assert.Equal(0, save.GetCarTier());

		shop.Close(null);
		Click(upgrades.upgradeTierBtn);
		Click(Get<GameObject>(tier, "goldBtn"));
		Assert.Equal(0, save.gold);
		Assert.Equal(1, save.GetCarTier());
		Assert.Equal(0, save.GetSpecsLevels()["ENGINE"]);
		Assert.Equal(200, save.GetCarValue());
		Step(0.6f);
		Assert.Equal("1,000", Get<UILabel>(upgrades, "cashBtnLbl").text);
		// The last tier has no next one to buy.
		save.carTiers["roadster"] = 4;
		Assert.False(tier.Setup("roadster", menu));
	}

	// ---- part upgrades ----

	[Fact]
	public void APaidUpgradeIsDeliveredWhenItsTimeHasPassedAndAnnounced()
	{
		DRSaveGame save = WithCar("roadster");
		Garage();
		menu.Fsm.ChangeState(menu.upgradeCarState);
		Step(0.6f);
		Assert.Equal("1,000", Get<UILabel>(upgrades, "cashBtnLbl").text);
		Assert.Equal("10:00", Get<UILabel>(upgrades, "cashDeliveryLbl").text);

		Click(upgrades.cashBtn);
		Assert.Equal(99000, save.cash);
		Task<TaskTypes> task = Delivery(CarSpecs.SpecType.PRIMARY_WEAPON);
		Assert.InRange(task.GetRemainingSeconds(), 599f, 600f);
		Step(1f);
		Assert.True(Get<GameObject>(upgrades, "bottomDeliveryInfoGrp").activeSelf);
		Assert.Equal("_deliveryTime : [b]10:00[-]", Get<UILabel>(upgrades, "realDeliveryLbl").text);
		Assert.False(Get<GameObject>(upgrades, "bottomBtnsGrp").activeSelf);
		Assert.Equal(0, save.GetSpecsLevels()["PRIMARY_WEAPON"]);

		task.endTime = DateTime.UtcNow.Ticks - 1;
		Step(0.1f);
		Assert.Equal(1, save.GetSpecsLevels()["PRIMARY_WEAPON"]);
		Assert.Null(Delivery(CarSpecs.SpecType.PRIMARY_WEAPON));
		Assert.True(notes.gameObject.activeSelf);
		Assert.Equal("Roadster", Get<UILabel>(notes, "upperLbl").text);
		Assert.Equal("_PRIMARY_WEAPON_UPGRADED", Get<UILabel>(notes, "detailsLbl").text);
		Step(1f);
		Assert.Equal("2,500", Get<UILabel>(upgrades, "cashBtnLbl").text);
	}

	[Fact]
	public void TwoDeliveriesEndingTogetherAreAnnouncedOneAfterTheOther()
	{
		WithCar("roadster");
		Garage();
		menu.Fsm.ChangeState(menu.upgradeCarState);
		Click(upgrades.cashBtn);
		Click(upgrades.specObjs[1].button);
		Click(upgrades.cashBtn);
		Delivery(CarSpecs.SpecType.PRIMARY_WEAPON).endTime = DateTime.UtcNow.Ticks - 2;
		Delivery(CarSpecs.SpecType.ENGINE).endTime = DateTime.UtcNow.Ticks - 1;
		Step(0.1f);
		UILabel details = Get<UILabel>(notes, "detailsLbl");
		Assert.Equal("_PRIMARY_WEAPON_UPGRADED", details.text);
		Step(4.1f);
		Assert.Equal("_ENGINE_UPGRADED", details.text);
		Step(4.1f);
		Assert.False(notes.gameObject.activeSelf);
	}

	[Fact]
	public void ThePartsPricesAndWaitingTimesGoByLevelUpToTheFifth()
	{
		DRSaveGame save = WithCar("roadster");
		CarSpecs specs = Blackboard.carBuilder.FindCar("roadster").specs;
		CarSpecs.UpgradingSpec rifle = specs.GetSpec(CarSpecs.SpecType.PRIMARY_WEAPON);
		int[] cash = new int[5], gold = new int[5], cashWait = new int[5], goldWait = new int[5];
		for (int level = 1; level <= 5; level++)
		{
			cash[level - 1] = rifle.GetSpecPrice(true, level);
			gold[level - 1] = rifle.GetSpecPrice(false, level);
			cashWait[level - 1] = rifle.GetWaitingTime(true, level);
			goldWait[level - 1] = rifle.GetWaitingTime(false, level);
		}
		Assert.Equal(new[] { 1000, 2500, 5000, 10000, 20000 }, cash);
		Assert.Equal(new[] { 10, 25, 50, 100, 200 }, gold);
		Assert.Equal(new[] { 600, 1800, 3600, 7200, 14400 }, cashWait);
		Assert.Equal(new[] { 0, 60, 120, 300, 600 }, goldWait);
		Assert.Equal(0, rifle.GetSpecPrice(true, 6));
		Assert.Contains("Requested Spec type level 6!", errors[0]);
		errors.Clear();
		// Every level adds 5 to the car's value, 100 at tier 1.
		Assert.Equal(100, save.GetCarValue());
		Assert.Equal(105, save.GetUpgradedSpecCarValue(CarSpecs.SpecType.PRIMARY_WEAPON));

		save.carsUpgrades["roadster"]["PRIMARY_WEAPON"] = 5;
		Garage();
		menu.Fsm.ChangeState(menu.upgradeCarState);
		Step(0.6f);
		Assert.True(Get<GameObject>(upgrades, "leftMaxLvlReachedGrp").activeSelf);
		Assert.False(Get<GameObject>(upgrades, "rightNotMaxLvlReachedGrp").activeSelf);
		Assert.Equal("125", Get<UILabel>(upgrades, "currentCarLvlLbl").text);
	}

	[Fact]
	public void UpgradeNowPaysGoldAndTheVideoWithNoAdLeavesTheTimer()
	{
		DRSaveGame save = WithCar("roadster");
		DRBravoShop shop = Shop();
		Garage();
		menu.Fsm.ChangeState(menu.upgradeCarState);
		Click(upgrades.cashBtn);
		Assert.Equal("3", upgrades.upgradeNowPriceLbl.text);
		Click(upgrades.upgradeNowBtn);
		Assert.Equal("Upgrade QuickComplete", shop.ContextWhereOpened);
		Assert.NotNull(Delivery(CarSpecs.SpecType.PRIMARY_WEAPON));
		shop.Close(null);
		save.ModifyMoney(10, false);

		Click(upgrades.reduceTimeBtn);
		Assert.Equal("Loading", Get<UILabel>(menu.infoPopup, "descLbl").text);
		Assert.True(menu.infoPopup.gameObject.activeSelf);
		Step(0.1f);
		Assert.False(menu.infoPopup.gameObject.activeSelf);
		Assert.InRange(Delivery(CarSpecs.SpecType.PRIMARY_WEAPON).GetRemainingSeconds(), 599f, 600f);

		Click(upgrades.upgradeNowBtn);
		Assert.Equal(7, save.gold);
		Assert.Equal(1, save.GetSpecsLevels()["PRIMARY_WEAPON"]);
		Assert.Null(Delivery(CarSpecs.SpecType.PRIMARY_WEAPON));
	}

	[Fact]
	public void ADeliveryRunsOnAcrossARestartAndEndsOnlyWhenItsTimeHasPassed()
	{
		WithCar("roadster");
		Garage();
		menu.Fsm.ChangeState(menu.upgradeCarState);
		Click(upgrades.cashBtn);
		EngineLoop.Reset();
		DRSaveGame save = Boot();
		Task<TaskTypes> task = Delivery(CarSpecs.SpecType.PRIMARY_WEAPON);
		Assert.InRange(task.GetRemainingSeconds(), 598f, 600f);
		Step(1f);
		Assert.Equal(0, save.GetSpecsLevels()["PRIMARY_WEAPON"]);
		task.endTime = DateTime.UtcNow.Ticks - 1;
		// A race holds the tasks until it ends.
		Blackboard.Instance.TasksFreezeToggle(true);
		Step(0.1f);
		Assert.Equal(0, save.GetSpecsLevels()["PRIMARY_WEAPON"]);
		Blackboard.Instance.TasksFreezeToggle(false);
		Step(0.1f);
		Assert.Equal(1, save.GetSpecsLevels()["PRIMARY_WEAPON"]);
		EngineLoop.Reset();
		Assert.Equal(1, Boot().GetSpecsLevels()["PRIMARY_WEAPON"]);
		Assert.Null(Delivery(CarSpecs.SpecType.PRIMARY_WEAPON));
	}

	[Fact]
	public void ShortOfMoneyTheUpgradeIsPaidWithTheOtherMoneyOrOpensTheShop()
	{
		DRSaveGame save = WithCar("roadster");
		Blackboard.Instance.ModifyMoney(-save.cash, true);
		save.ModifyMoney(12, false);
		DRBravoShop shop = Shop();
		Garage();
		menu.Fsm.ChangeState(menu.upgradeCarState);
		Click(upgrades.cashBtn);
		Assert.True(menu.buyUsingOtherMoneyPopup.gameObject.activeSelf);
		Assert.Null(Delivery(CarSpecs.SpecType.PRIMARY_WEAPON));
		Click(Get<GameObject>(menu.buyUsingOtherMoneyPopup, "buyBtn"));
		Assert.Equal(2, save.gold);
		// Gold pays for the gold delivery time, none at level 1.
		Step(0.1f);
		Assert.Equal(1, save.GetSpecsLevels()["PRIMARY_WEAPON"]);

		Click(upgrades.goldBtn);
		Assert.True(shop.IsOpen);
		Assert.Equal("Buy Upgrade", shop.ContextWhereOpened);
		Assert.Null(Delivery(CarSpecs.SpecType.PRIMARY_WEAPON));
		Assert.Equal(2, save.gold);
	}

	// ---- skins and colours ----

	private Color CarColor()
	{
		return menu.GetCar().GetComponentInChildren<Renderer>().sharedMaterial.color;
	}

	[Fact]
	public void BuyingASkinAndThenAColourForItEquipsThem()
	{
		DRSaveGame save = WithCar("roadster");
		Garage();
		MainMenu.CustomizeCarState customize = menu.customizeCarState;
		// One button for each of the car's two skins is left.
		Assert.Equal(2, Get<UIScrollView>(customize, "scrollView").transform.GetChild(0).childCount);
		menu.Fsm.ChangeState(customize);
		Step(0.6f);
		Click(customize.skinBtns[1].gameObject);
		Step(0.6f);
		Assert.Equal(Blackboard.carBuilder.GetSkinColors("roadster", 1)[0], CarColor());
		Assert.Equal("1,600", Get<UILabel>(customize, "cashLbl").text);
		Assert.Equal("2,000", Get<UILabel>(customize, "prevCashLbl").text);

		Click(customize.cashBtn);
		Assert.Equal(98400, save.cash);
		Assert.True(save.IsSkinOwned("roadster", 1));
		Assert.Equal(1, save.GetEquippedSkin());
		Assert.False(save.isOfferAvailable("CAR_SKIN_roadster_SKIN_1"));
		Assert.Same(menu.carBoughtState, menu.Fsm.GetCurrentState());

		menu.Fsm.ChangeState(customize);
		Click(customize.colorBtns[2].gameObject);
		Step(0.6f);
		Assert.Equal(Blackboard.carBuilder.GetSkinColors("roadster", 1)[2], CarColor());
		Assert.True(Get<GameObject>(customize, "buyButtonsGrp").activeSelf);
		Assert.Equal("500", Get<UILabel>(customize, "cashLbl").text);
		Click(customize.cashBtn);
		Assert.Equal(97900, save.cash);
		Assert.True(save.IsColorOwned("roadster", 1, 2));
		Assert.Equal(2, save.GetEquippedColor());
	}

	[Fact]
	public void AFreeColourTicketBuysAColourAndAnOwnedOneIsOnlyEquipped()
	{
		DRSaveGame save = WithCar("roadster");
		save.freeColors = 1;
		save.ForceOwnColor("roadster", 0, 1);
		Garage();
		MainMenu.CustomizeCarState customize = menu.customizeCarState;
		menu.Fsm.ChangeState(customize);
		Click(customize.colorBtns[3].gameObject);
		Step(0.6f);
		Assert.Equal("_FREE_COLOR", Get<UILabel>(customize, "floatingButtonLbl").text);
		Click(customize.floatingBtn);
		Assert.Equal(0, save.freeColors);
		Assert.Equal(100000, save.cash);
		Assert.True(save.IsColorOwned("roadster", 0, 3));
		Assert.Equal(3, save.GetEquippedColor());

		menu.Fsm.ChangeState(customize);
		Click(customize.colorBtns[1].gameObject);
		Step(0.6f);
		Assert.Equal("_SELECT", Get<UILabel>(customize, "floatingButtonLbl").text);
		Assert.False(Get<GameObject>(customize, "buyButtonsGrp").activeSelf);
		Click(customize.floatingBtn);
		Assert.Equal(1, save.GetEquippedColor());
		Assert.Equal(100000, save.cash);
		Assert.Same(customize, menu.Fsm.GetCurrentState());
	}

	// ---- copilots ----

	[Fact]
	public void AHiredCopilotsContractEndsAfterItsTimeWithItsNotification()
	{
		DRSaveGame save = WithCar("roadster");
		save.freeCopilots = 0;
		save.ModifyCopilotAffinity(2500, 1);
		Garage();
		MainMenu.SelectCopilotState copilots = Copilots();
		menu.Fsm.ChangeState(copilots);
		Click(copilots.copilotBtns[1]);
		Step(0.6f);
		Assert.Equal("Gunner", menu.GetCopilotController().name);
		Assert.Equal("25%", Get<UILabel>(copilots, "affinityLbl").text);
		Assert.Equal("6,000", Get<UILabel>(copilots, "cashPriceLbl").text);
		Click(copilots.cashBtn);
		Assert.Equal(94000, save.cash);
		Assert.Equal(1, save.copilotIndex);
		Task<TaskTypes> contract = Blackboard.taskManager.GetFirstActiveTask(Blackboard.copilotManager.GetCopilot(1), TaskTypes.COPILOT_CONTRACT);
		Assert.InRange(contract.GetRemainingSeconds(), Blackboard.SECONDS_IN_A_DAY - 1, Blackboard.SECONDS_IN_A_DAY);
		Step(0.6f);
		Assert.Equal("1d 00:00:00", Get<UILabel>(copilots, "hiredTimeLbl").text);

		contract.endTime = DateTime.UtcNow.Ticks - 1;
		Step(0.1f);
		Assert.Equal(save.copilotsArray[save.defaultCopilotArrayIndex], save.copilotIndex);
		Assert.Equal("Gunner", Get<UILabel>(notes, "upperLbl").text);
		Assert.Equal("_CONTRACT_ENDED", Get<UILabel>(notes, "detailsLbl").text);

		save.freeCopilots = 1;
		Click(copilots.copilotBtns[2]);
		Step(0.6f);
		Assert.False(copilots.cashBtn.activeSelf);
		Click(copilots.freeCopilotBtn);
		Assert.Equal(0, save.freeCopilots);
		Assert.Equal(94000, save.cash);
		Assert.Equal(2, save.copilotIndex);
	}

	[Fact]
	public void AHiredCopilotsWeaponIsUpgradedLevelByLevelAtItsLevelsPrices()
	{
		DRSaveGame save = WithCar("roadster");
		Blackboard.Instance.SelectCopilot(1);
		save.copilotsWeaponLevels["1"][0] = 3;
		Blackboard.Instance.ModifyMoney(6000 - save.cash, true);
		DRBravoShop shop = Shop();
		Garage();
		MainMenu.SelectCopilotState copilots = Copilots();
		menu.Fsm.ChangeState(copilots);
		Step(0.6f);
		Assert.Equal("4,000", Get<UILabel>(copilots, "cashPriceLbl").text);
		Click(copilots.cashBtn);
		Assert.Equal(4, save.GetCopilotWeaponLevels(1)[0]);
		Assert.Equal(2000, save.cash);
		Assert.Equal("8,000", Get<UILabel>(copilots, "cashPriceLbl").text);
		Assert.Equal(Mathf.FloorToInt(45 * 1.5f), Blackboard.copilotManager.GetCopilot(1).weapon1.GetWeaponSpecValue(CopilotWeaponSpecs.SpecType.DAMAGE_PER_SECOND, 4));

		Click(copilots.cashBtn);
		Assert.Equal("Upgrade Copilot Weapon", shop.ContextWhereOpened);
		Assert.Equal(4, save.GetCopilotWeaponLevels(1)[0]);
		save.ModifyMoney(80, false);
		Click(copilots.goldBtn);
		Assert.Equal(5, save.GetCopilotWeaponLevels(1)[0]);
		Step(0.6f);
		Assert.Equal(0, save.gold);
		Assert.False(copilots.cashBtn.activeSelf);
		Assert.False(copilots.goldBtn.activeSelf);
	}

	// ---- the in-app shop ----

	[Fact]
	public void AnUnpaidPurchaseGrantsNothingAndAnApprovedOneGrantsThePackOrTheTank()
	{
		DRSaveGame save = Boot();
		DRBravoShop shop = Shop();
		Billing.Store.ListProduct(PACK, "0,99", "EUR");
		Billing.Store.ListProduct(TANK, "1,99", "EUR");
		EngineLoop.Step(1f / 60f);
		BravoShopItem pack = shop.GetItem("_shopItem_0");
		BravoShopItem tank = shop.GetItem("FuelUpgrade");
		Assert.Equal(100, pack.RewardQuantity);
		shop.Buy(pack);
		shop.Buy(tank);
		Step(0.1f);
		Assert.Equal("_PURCHASE_FAILED", shop.messagePopUp.messageText.text);
		Assert.Equal(0, save.gold);
		Assert.Equal(Blackboard.DEFAULT_FUEL_AMOUNT, save.maxFuel);

		Billing.Store.ApproveNextPurchase(PACK);
		shop.Buy(pack);
		Billing.Store.ApproveNextPurchase(TANK);
		shop.Buy(tank);
		Step(0.1f);
		Assert.Equal("_PURCHASE_DONE", shop.messagePopUp.messageText.text);
		Assert.Equal(100, save.gold);
		Assert.Equal(Blackboard.MAX_FUEL_AMOUNT, save.maxFuel);
		Assert.Equal(Blackboard.MAX_FUEL_AMOUNT, save.fuel);
		EngineLoop.Reset();
		Assert.Equal(100, Boot().gold);
	}

	// ---- the power-up shop ----

	// The race's part the shop before a race needs: the race camera, the game mode, three power-ups
	// (the X-ray one with its screen effect), the HUD camera and the HUD, loaded with its shop.
	private PowerUpsShop PowerUpShop()
	{
		Tutorial();
		GameObject cam = Make("Race Camera", typeof(Camera), typeof(CameraController));
		cam.GetComponent<CameraController>().enabled = false;
		cam.SetActive(true);
		GameObject race = Make("Race", typeof(GameMode), typeof(DRScoreSystem));
		race.GetComponent<GameMode>().enabled = false;
		race.SetActive(true);
		GameObject screen = Make("Screen", typeof(IxvoZo.ScreenResolutionChanger));
		screen.GetComponent<IxvoZo.ScreenResolutionChanger>().renderMaterial = new Material((Shader)null);
		screen.SetActive(true);
		GameObject powerUps = Make("PowerUps", typeof(PowerUpXRay), typeof(PowerUpArmorPlates), typeof(PowerUpExtraAmmo));
		powerUps.GetComponent<PowerUpXRay>().nameKey = "X Ray";
		powerUps.GetComponent<PowerUpXRay>().xrayMaterial = new Material((Shader)null);
		powerUps.SetActive(true);
		new GameObject("HUD Camera", typeof(Camera)).tag = "HudCamera";
		// The HUD's Start joins the race's initializer, which is left out.
		DRHud.Instance.enabled = false;
		PowerUpsShop shop = DRHud.Instance.powerUpShop;
		DRHud.Instance.TogglePowerUpsShop(true);
		Step(0.7f);
		return shop;
	}

	private static PowerUpItemShop Row(PowerUpsShop shop, string name)
	{
		return Array.Find(shop.powerUpItems, r => r.namePowerUp.text == name);
	}

	[Fact]
	public void APowerUpIsBoughtBeforeARaceWithCashGoldOrAFreeToken()
	{
		DRSaveGame save = Boot();
		PowerUpsShop shop = PowerUpShop();
		PowerUpItemShop xray = Row(shop, "X Ray");
		Assert.Equal("1000", xray.costSoft.text);
		Assert.Equal("100000", shop.mySoftCoins.text);
		Click(xray.btnCoin.gameObject);
		Assert.Equal(99000, save.cash);
		Assert.Equal("X Ray", GameMode.Instance.AvailablePowerUp.nameKey);
		Step(1.5f);
		Assert.False(shop.gameObject.activeSelf);

		// The next race: no gold buys nothing, two gold buy it.
		EngineLoop.Reset();
		save = Boot();
		shop = PowerUpShop();
		Click(Row(shop, "X Ray").btnHard.gameObject);
		Assert.Null(GameMode.Instance.AvailablePowerUp);
		Assert.True(shop.gameObject.activeSelf);
		save.ModifyMoney(2, false);
		Click(Row(shop, "X Ray").btnHard.gameObject);
		Assert.Equal(0, save.gold);
		Assert.Equal(99000, save.cash);
		Assert.Equal("X Ray", GameMode.Instance.AvailablePowerUp.nameKey);

		save.freePowerUps = 1;
		Blackboard.Instance.Save();
		EngineLoop.Reset();
		save = Boot();
		shop = PowerUpShop();
		Assert.False(Row(shop, "X Ray").btnCoin.gameObject.activeSelf);
		Click(Row(shop, "X Ray").btnFree.gameObject);
		Assert.Equal(0, save.freePowerUps);
		Assert.Equal(99000, save.cash);
		Assert.Equal("X Ray", GameMode.Instance.AvailablePowerUp.nameKey);
	}
}

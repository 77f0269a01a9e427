/*
 * Builds in code the objects that the main menu scene would load, so menu tests can run MainMenu
 * against a booted game. BuildMenu creates the music, shop, dialogs, camera rig and menu root
 * while they are inactive, and assigns the popup windows. It then lets Wire fill each still-empty
 * serialized reference with a new child object named after its field, and adds by hand the pieces
 * the menu looks up by path. Wire, Make and Concrete call one another with a depth count that ends
 * the growth, and Child reuses any object already at a path. Objects are activated, and stepped a
 * frame, only once their references are set. MenuTest runs these steps in order and clears the
 * menu statics on Dispose.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

// The main menu scene, which is not written: the objects MainMenu and its screens are given there,
// the camera rig, the music, the shop and the dialogs, after the shared state has started as the
// splash starts it.
public static class MenuFixture
{
	/// <summary>
	/// Only the fields each type declares itself, public or not. Wire walks the base types one at a
	/// time, so each inherited field is visited once, at the type that declares it.
	/// </summary>
	private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;


	/// <summary>
	/// Boots the shared state through EngineTest.Boot. MenuTest.Menu calls this before Veteran and
	/// BuildMenu.
	/// </summary>
	public static void StartGame()
	{
		EngineTest.Boot();
	}

	// A player past the tutorial, driving the starter car, with today's reward and
	// Facebook reminder behind.
	public static DRSaveGame Veteran()
	{
		// Edits the booted save in place and returns that same object. The car is bought before it
		// is equipped.
		DRSaveGame save = Blackboard.saveGame;
		save.BuyCar(Blackboard.Instance.defaultCar);
		save.EquipCar(Blackboard.Instance.defaultCar);
		save.tutorialStage = (int)TutorialManager.Stages.ENDED;
		// The reward date is held as text from DateTime.ToString in UTC, while the reminder time
		// is a local DateTime.
		save.nextDailyRewardDate = DateTime.UtcNow.ToString();
		save.timeLastFacebookReminder = DateTime.Now;
		return save;
	}

	// The menu scene: the camera rig and the menu's own objects, woken as a scene load wakes them.
	public static MainMenu BuildMenu()
	{
		// Created active, so its components wake at once. None of their references are wired.
		new GameObject("Music", typeof(AudioSource), typeof(MusicManager));
		GameObject shop = new GameObject("Shop");
		// The shop stays inactive while Add fills its empty references, so BravoShop wakes only at
		// the SetActive(true) below, with those references already set.
		shop.SetActive(false);
		Add<BravoShop>(shop);
		shop.SetActive(true);
		DialogManager dialogs = new GameObject("Dialogs").AddComponent<DialogManager>();
		// Three dialogs, each of one sentence spoken by Boss, whose key is the id plus "_1". For
		// example, TutorialStart uses TutorialStart_1.
		dialogs.dialogs = Array.ConvertAll(new[] { "TutorialStart", "TutorialPrebuy", "TutorialCarBought" }, id => new DialogManager.Dialog
		{
			dialogId = id,
			sentences = new[] { new DialogManager.Sentence { localizationKey = id + "_1", character = "Boss" } }
		});

		GameObject rig = new GameObject("Camera Rig");
		// The rig stays inactive until the windows and menu are in place. Its controller's
		// references are assigned by hand below, not through Wire.
		rig.SetActive(false);
		MenuCameraController cams = rig.AddComponent<MenuCameraController>();
		cams.traveller = rig.AddComponent<MenuCameraTraveller>();
		cams.orbital = rig.AddComponent<OrbitalCamera>();
		// Child makes Noise under the rig. The next call finds that Noise again and adds Main
		// Camera beneath it.
		cams.noise = Child(rig.transform, "Noise").AddComponent<CamNoise>();
		GameObject cam = Child(rig.transform, "Noise/Main Camera");
		// Tagged so that Camera.main finds it.
		cam.tag = "MainCamera";
		cam.transform.localPosition = new Vector3(0f, 0f, -6f);
		cams.cam = cam.AddComponent<Camera>();
		cams.fade = cam.AddComponent<CameraFade>();
		rig.transform.position = new Vector3(0f, 1.5f, 0f);
		rig.transform.eulerAngles = new Vector3(15f, 0f, 0f);

		// The windows come first, so a back key that opens one is not also taken by it.
		GameObject windows = new GameObject("Windows");
		windows.SetActive(false);
		GameObject root = new GameObject("Main Menu");
		root.SetActive(false);
		root.AddComponent<UIRoot>();
		// Only public fields declared exactly as DRWindow. Each is made under the inactive Windows
		// object at depth 1, and Concrete picks the popup class from the field's name.
		FieldInfo[] popups = Array.FindAll(typeof(MainMenu).GetFields(), f => f.FieldType == typeof(DRWindow));
		object[] made = Array.ConvertAll(popups, f => Make(f.FieldType, f.Name, windows.transform, 1));
		// Added while root is inactive, so MainMenu wakes only when root is activated at the end.
		MainMenu menu = root.AddComponent<MainMenu>();
		for (int i = 0; i < popups.Length; i++)
		{
			// Set before Wire runs. Wire then finds these fields filled and leaves them as they
			// are.
			popups[i].SetValue(menu, made[i]);
		}
		EngineTest.Set(menu, "hudCamera", Child(root.transform, "UI Camera").AddComponent<Camera>());
		// The speech boxes are prefabs, copied for each speaker, not scene objects.
		menu.panelDialogWindow = Child(root.transform, "Dialog Panel");
		ManagerDialogWindow dialogWindow = Add<ManagerDialogWindow>(Child(menu.panelDialogWindow.transform, "DialogWindow"));
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		// Moving the two boxes under the inactive Prefabs object keeps them asleep and out of the
		// menu's hierarchy.
		dialogWindow.leftBoxDialogResource.transform.parent = prefabs.transform;
		dialogWindow.rightBoxDialogResource.transform.parent = prefabs.transform;
		// Assigned before Wire, so Wire does not build a second, empty window for this field.
		menu.mapState.dialogWindowManager = dialogWindow;
		// Fills every serialized reference of the menu that is still empty, and those of its
		// nested state objects, each under a child of root named after its field. That is why
		// selectCarState, customizeCarState and the other states can be found by name below.
		Wire(menu, root.transform);

		Transform select = root.transform.Find("selectCarState");
		GameObject carBtn = menu.selectCarState.carBtnPrefab;
		// The prefab Wire made is moved under scrollView/Wrap, and Child creates Wrap if it is
		// absent. Find needs a scrollView child under select for this to work.
		carBtn.transform.parent = Child(select.Find("scrollView"), "Wrap").transform;
		Add<UIWrapContent>(carBtn.transform.parent.gameObject);
		Add<UICenterOnChild>(carBtn.transform.parent.gameObject);
		Child(carBtn.transform, "Car Name Lbl").AddComponent<UILabel>();
		Add<LowerButton>(carBtn);
		Add<OfferButton>(carBtn);
		foreach (GameObject tab in new[] { menu.selectCarState.carTabBtn, menu.selectCarState.weapon1TabBtn, menu.selectCarState.weapon2TabBtn })
		{
			Add<UITransformFollower>(tab);
		}

		Transform wrap = Child(root.transform.Find("customizeCarState/scrollView"), "Wrap").transform;
		Add<UIWrapContent>(wrap.gameObject);
		Add<UICenterOnChild>(wrap.gameObject);
		GameObject skin = Child(wrap, "Skin 0 Btn");
		menu.customizeCarState.skinBtns.Add(Add<LowerButton>(skin));
		Add<OfferButton>(skin);
		// wrap.parent.parent is customizeCarState, two steps up from
		// customizeCarState/scrollView/Wrap. So the buttons Color 0 to Color 3 sit beside
		// scrollView.
		menu.customizeCarState.colorBtns = Array.ConvertAll(new[] { 0, 1, 2, 3 }, i => Add<SkinColorButton>(Child(wrap.parent.parent, "Color " + i)));

		UpgradeCarController upgrades = menu.upgradeCarState.upgradeCarController;
		// One entry per spec type, from 0 up to but not including _MAX. Each button object is
		// named after its enum value.
		upgrades.specObjs = new UpgradeCarController.SpecObj[(int)CarSpecs.SpecType._MAX];
		for (int i = 0; i < upgrades.specObjs.Length; i++)
		{
			GameObject button = Child(upgrades.transform, ((CarSpecs.SpecType)i).ToString());
			Add<SpecButton>(button).specType = (CarSpecs.SpecType)i;
			Add<LowerButton>(button);
			Add<OfferButton>(button);
			Add<UpgradeAvailability>(button);
			upgrades.specObjs[i] = new UpgradeCarController.SpecObj { type = (CarSpecs.SpecType)i, button = button, description = "_desc" };
		}
		Add<LowerButton>(menu.upgradeCarState.upgradeCopilotBtn);
		GameObject requirements = Child(upgrades.transform, "Requirements");
		requirements.AddComponent<UIGrid>();
		// The group Wire made for this non-public field is moved under the grid.
		EngineTest.Get<GameObject>(upgrades, "requiredLvlGrp").transform.parent = requirements.transform;

		MainMenu.SelectCopilotState copilots = menu.selectCopilotState;
		GameObject copilotBtn = EngineTest.Get<GameObject>(copilots, "copilotBtnPrefab");
		copilotBtn.transform.parent = Child(root.transform.Find("selectCopilotState/scrollView"), "Wrap").transform;
		Add<UIWrapContent>(copilotBtn.transform.parent.gameObject);
		Child(copilotBtn.transform, "Copilot Name Lbl").AddComponent<UILabel>();
		Add<LowerButton>(copilotBtn);
		foreach (GameObject tab in new[] { copilots.copilotTab, copilots.weapon1Tab, copilots.weapon2Tab })
		{
			Add<DoubleSpriteButton>(tab);
		}
		copilots.weapon1Glow.AddComponent<TweenAlpha>();
		copilots.weapon2Glow.AddComponent<TweenAlpha>();

		Child(menu.mapScene.transform, "Garage");
		foreach (string place in new[] { "Camera Parent", "Story", "Ladder", "Challenge", "Daily" })
		{
			// Each of these points sits 20 units ahead of its parent on z.
			Child(menu.mapScene.transform, "Season 0/" + place).transform.localPosition = new Vector3(0f, 0f, 20f);
		}
		foreach (string place in new[] { "TargetStartingPosition", "TargetPosition" })
		{
			Child(menu.bossScene.transform, "Season_0/" + place);
		}
		Child(menu.bossScene.transform, "Season_0/Boss Face Parent/Boss Face Tex").AddComponent<MeshRenderer>().material = new Material((Shader)null);
		Child(menu.bossScene.transform, "Season_0/Boss Name Parent/Arrows Lbl").AddComponent<TweenPosition>().delay = 0.2f;
		Child(menu.bossScene.transform, "Season_0/Car Name Parent/Arrows Lbl").AddComponent<TweenPosition>().delay = 0.4f;
		// The later seasons' stages, which the boss show hides.
		Child(menu.bossScene.transform, "Season_1");
		Child(menu.bossScene.transform, "Season_2");
		MainMenu.CarBoughtState bought = menu.carBoughtState;
		// Five entries each. Rotations and offsets stay at zero, and every distance is -4.
		bought.cameraRotations = new Vector3[5];
		bought.lookAtOffsets = new Vector3[5];
		bought.cameraDistances = new[] { -4f, -4f, -4f, -4f, -4f };
		bought.walls.material = new Material((Shader)null);
		bought.carNameText.gameObject.AddComponent<MeshRenderer>();

		Child(menu.tutorialTapHere.transform, "Arrow");
		Child(menu.tutorialTapHere.transform, "Fade").AddComponent<UIWidget>();

		// The buttons the tutorial blocks take touches through their colliders on the UI layer.
		foreach (GameObject button in new[] { menu.backBtn.gameObject, carBtn, menu.selectCarState.leftBtn, menu.homeState.customizeBtn, menu.homeState.raceBtn, menu.customizeCarState.floatingBtn })
		{
			button.AddComponent<BoxCollider>();
			button.layer = LayerMask.NameToLayer("UI");
		}

		// The windows wake and start first, hidden until opened.
		foreach (DRWindow window in root.GetComponentsInChildren<DRWindow>(true))
		{
			window.transform.parent = windows.transform;
		}
		windows.SetActive(true);
		EngineLoop.Step(1f / 60f);
		rig.SetActive(true);
		root.SetActive(true);
		// A second frame lets the rig and menu, woken by the activations above, run their Start
		// before the menu is returned.
		EngineLoop.Step(1f / 60f);
		return menu;
	}

	// A race scene as far as the tutorial reaches into it: its game mode, not started, and its HUD.
	public static GameMode Race()
	{
		GameObject mode = new GameObject("GameMode");
		// Kept inactive to the end, so GameMode and SceneInitializer never wake. Instance and Fsm
		// are set through reflection instead.
		mode.SetActive(false);
		GameMode game = mode.AddComponent<GameMode>();
		mode.AddComponent<SceneInitializer>();
		// Sets the static property by reflection, so code that reads GameMode.Instance finds this
		// object.
		typeof(GameMode).GetProperty("Instance").SetValue(null, game);
		typeof(GameMode).GetProperty("Fsm").SetValue(game, FSM.CreateFSM(game));
		new GameObject("HUD Camera", typeof(Camera)).tag = "HudCamera";
		GameObject hud = new GameObject("HUD");
		hud.SetActive(false);
		DRHud drHud = hud.AddComponent<DRHud>();
		foreach (string name in new[] { "tutorialTapHere", "skipBulletTime", "pauseWindow", "endGameWindow" })
		{
			// Each named DRHud field is set to a child object of the same name.
			EngineTest.Set(drHud, name, Child(hud.transform, name));
		}
		foreach (string name in new[] { "chargeButtonSp", "mainAttackButtonSp", "secondaryButtonAttack", "powerUpButton", "pauseButtonSp" })
		{
			EngineTest.Set(drHud, name, Child(hud.transform, name).AddComponent<UIButton>());
		}
		EngineTest.Set(drHud, "secondaryAttackButtonSp", Child(hud.transform, "secondaryAttackButtonSp").AddComponent<UIEventListener>());
		// Both weak-part fields share one WeakPartUI, which is then deactivated.
		drHud.weakPartRight = drHud.weakPartLeft = Child(hud.transform, "weakPart").AddComponent<WeakPartUI>();
		drHud.weakPartRight.gameObject.SetActive(false);
		// The HUD wakes only now, after all its references are set.
		hud.SetActive(true);
		return game;
	}

	public static GameObject Child(Transform parent, string path)
	{
		// Walks the path one name at a time, reusing each existing child and creating any that are
		// missing, and returns the object at the last name. For example, "Noise/Main Camera" under
		// the rig reuses Noise and adds Main Camera.
		foreach (string name in path.Split('/'))
		{
			Transform found = parent.Find(name);
			if (found == null)
			{
				found = new GameObject(name).transform;
				found.parent = parent;
			}
			parent = found;
		}
		return parent.gameObject;
	}

	public static T Add<T>(GameObject go) where T : Component
	{
		// Takes the component already on the object or adds one. Wire then fills its empty
		// references at depth 1 under the same object.
		T c = go.GetComponent<T>() ?? go.AddComponent<T>();
		Wire(c, go.transform, 1);
		return c;
	}

	// Every scene reference of the target still empty gets an object of its own under the owner,
	// named after the field, and that object's references in turn, as a scene would hold them.
	public static void Wire(object target, Transform owner, int depth = 0)
	{
		// Climbs from the runtime type through its base types, stopping at MonoBehaviour or at the
		// first type with a namespace. So only the program's own global-namespace types are wired.
		for (Type t = target.GetType(); t != null && t.Namespace == null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(Fields))
			{
				// Skips fields Unity would not serialize: those marked NonSerialized, those hidden
				// with HideInInspector, and those that are neither public nor marked
				// SerializeField.
				if (f.IsNotSerialized || f.IsDefined(typeof(HideInInspector)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
				{
					continue;
				}
				object value = f.GetValue(target);
				Type type = f.FieldType;
				// The second test also catches destroyed or missing Unity objects, which compare
				// equal to null through UnityEngine.Object's operator.
				if (value == null || (value is UnityEngine.Object && (UnityEngine.Object)value == null))
				{
					object made = Make(type, f.Name, owner, depth);
					// Make returns null for types it cannot build, and those fields stay empty.
					if (made != null)
					{
						f.SetValue(target, made);
					}
				}
				else if (type.IsClass && type.Namespace == null && !(value is UnityEngine.Object) && !(value is IEnumerable) && depth < 4)
				{
					// A nested object of the program's own classes that already exists is wired in
					// turn, under a child named after the field, while depth is below 4.
					// Collections and Unity objects are skipped.
					Wire(value, Child(owner, f.Name).transform, depth + 1);
				}
			}
		}
	}

	private static object Make(Type type, string name, Transform owner, int depth)
	{
		// Clips are made through their non-public constructor and get no object in the scene.
		if (type == typeof(AudioClip))
		{
			return Activator.CreateInstance(type, true);
		}
		// && binds before ||. The result is null for any type that is neither GameObject nor a
		// Component, and for every type once depth is over 3, which ends the recursion.
		if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) || depth > 3)
		{
			return null;
		}
		Type concrete = Concrete(type, name);
		if (concrete == null)
		{
			return null;
		}
		GameObject go = Child(owner, name);
		// Every made object carries a UIWidget unless the component to add is itself a UIRect. For
		// GameObject and Transform fields, this means one widget on the new object.
		if (!typeof(UIRect).IsAssignableFrom(concrete))
		{
			go.AddComponent<UIWidget>();
		}
		if (type == typeof(GameObject))
		{
			return go;
		}
		if (type == typeof(Transform))
		{
			return go.transform;
		}
		// The component lands on the object named after the field. UIRect and UITweener components
		// are not wired any further.
		Component c = go.AddComponent(concrete);
		if (!(c is UIRect) && !(c is UITweener))
		{
			Wire(c, go.transform, depth + 1);
		}
		return c;
	}

	private static Type Concrete(Type type, string name)
	{
		// Window fields map by name to their popup class, and any other name gets InfoPopup.
		if (type == typeof(DRWindow))
		{
			switch (name)
			{
			case "fuelPopup": return typeof(FuelPopup);
			case "dailyRewardPopup": return typeof(DailyRewardPopup);
			case "levelUpPopup": return typeof(LevelUpPopup);
			case "upgradeTierPopup": return typeof(UpgradeTierPopup);
			case "buyUsingOtherMoneyPopup": return typeof(BuyUsingOtherMoneyPopup);
			case "carTierInfoPopUp": return typeof(CarTierInfoPopUp);
			case "exitApp": return typeof(ExitGamePopUp);
			default: return typeof(InfoPopup);
			}
		}
		if (type == typeof(UIRect))
		{
			return typeof(UIWidget);
		}
		if (type == typeof(Renderer))
		{
			return typeof(MeshRenderer);
		}
		// An abstract type with no mapping gives null, so its field stays empty.
		return type.IsAbstract ? null : type;
	}
}

// A test of the menu: the game started, the menu scene built, and the statics the menu and the
// tutorial leave behind cleared.
public abstract class MenuTest : EngineTest
{
	protected MainMenu menu;

	/// <summary>
	/// The save is made veteran and a copilot is selected before the menu is built, so the menu
	/// wakes with them. The final one-second step lets its start-up settle.
	/// </summary>
	protected MainMenu Menu(bool veteran = true)
	{
		MenuFixture.StartGame();
		if (veteran)
		{
			MenuFixture.Veteran();
			Blackboard.Instance.SelectCopilot(0);
		}
		menu = MenuFixture.BuildMenu();
		Step(1f);
		return menu;
	}

	protected FSM.FSMState State
	{
		// The current state of the menu's state machine.
		get { return menu.Fsm.GetCurrentState(); }
	}

	protected static void Click(GameObject button, float wait = 1.5f)
	{
		// Sends OnClick as a UI click would, then advances the clock by wait seconds.
		button.SendMessage("OnClick");
		Step(wait);
	}

	protected static void Back(float wait = 1.5f)
	{
		// Escape is held for one 1/60 s frame before release, so one update sees it down.
		Input.PressKey(KeyCode.Escape);
		Step(1f / 60f);
		Input.ReleaseKey(KeyCode.Escape);
		Step(wait);
	}

	public override void Dispose()
	{
		const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
		// Clears the static scene-load handler and the three static race properties so they do not
		// reach the next test. The base Dispose runs last.
		typeof(SceneLoader).GetField("OnSceneLoaded", statics).SetValue(null, null);
		foreach (string race in new[] { "SelectedRace", "LatestWonRace", "LatestPlayedRace" })
		{
			typeof(CampaignManager).GetProperty(race).SetValue(null, null);
		}
		base.Dispose();
	}
}

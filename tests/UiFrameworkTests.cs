/*
 * Builds a small UI scene in Ui() and drives the UIController through screen swaps, the screen
 * stack, back-key responders, HUDs, shared widgets, button groups, fades, particle cleanup and
 * helpers, stepping time with Engine.Frame. Log gathers screen enter, exit and modal events in
 * order, and Output captures console warnings. Each test starts with Ui() or Engine.Reset because
 * Log and Fader are statics.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The UI framework's jobs, on a small scene built here.
public class UiFrameworkTests
{
	static string Log;
	static MeshRenderer Fader;

	class ScreenA : ScreenBase
	{
		public override void EnterScreen(ScreenContext context)
		{
			base.EnterScreen(context);
			// A null context logs an empty driver name, which is why the log can read "ScreenB in
			// ;".
			Log += GetType().Name + " in " + (context == null ? "" : context.DriverName) + ";";
		}

		public override void ExitScreen() { base.ExitScreen(); Log += GetType().Name + " out;"; }
		public override void OnModalOpened() { Log += "modal open;"; }
		public override void OnModalClosed() { Log += "modal closed;"; }
	}

	class ScreenB : ScreenA { }
	class SharedScreen : ScreenBase { }
	class HudA : WidgetBase { }
	class HudB : WidgetBase { }
	class Single : MonoSingleton<Single> { }

	class Popup : ModalPopupBase, IBackButtonResponder
	{
		public void BackButtonPressed() { Log += "Popup back;"; }
	}

	static GameObject Child(string name, GameObject parent)
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	static GameObject Prefab<T>() where T : Component
	{
		var go = new GameObject(typeof(T).Name);
		Engine.MakeAsset(go);
		go.AddComponent<T>();
		return go;
	}

	// Two screens (B answers the back key), two HUDs and a modal popup.
	static UIController Ui()
	{
		Engine.Reset();
		Log = "";
		var root = new GameObject("UI Root");
		root.AddComponent<UIRoot>().manualHeight = 500;
		Fader = Child("Fader", root).AddComponent<MeshRenderer>();
		Fader.material = new Material();
		Fader.gameObject.SetActive(false);
		GameObject a = Prefab<ScreenA>(), b = Prefab<ScreenB>(), load = Prefab<LoadScreen>();
		Child("Button", a).AddComponent<UIButton>().gameObject.AddComponent<UIScrollView>();
		// Only ScreenB answers the back key; BackKeyGoesOnlyToTheTopmostResponder relies on
		// ScreenA not doing so.
		GameHost.Set(b.GetComponent<ScreenB>(), "_respondsToBackButton", true);
		load.AddComponent<UIPanel>();

		var ui = new GameObject("UI");
		// The controller's object stays inactive until its prefabs, fader and main panel are set,
		// so they are in place when it starts.
		ui.SetActive(false);
		UIController c = ui.AddComponent<UIController>();
		GameHost.Set(c, "ScreenPrefabs", new[] { a, b });
		GameHost.Set(c, "HudPrefabs", new[] { Prefab<HudA>(), Prefab<HudB>() });
		GameHost.Set(c, "SharedWidgetPrefabs", new[] { Prefab<Popup>(), Prefab<SharedScreen>() });
		GameHost.Set(c, "LoadScreenPrefab", load);
		GameHost.Set(c, "_faderRenderer", Fader);
		GameHost.Set(c, "_mainPanel", Child("Panel", root).AddComponent<UIPanel>());
		ui.SetActive(true);
		Engine.Frame(0.05f);
		return c;
	}

	static void Run(float seconds)
	{
		// Steps 0.05 s frames until at least the given time has run; float sums may add one extra
		// frame.
		for (float t = 0; t < seconds; t += 0.05f)
			Engine.Frame(0.05f);
	}

	static void Escape()
	{
		// The key is down for exactly one frame, so one press reaches the responders once.
		Input.SetKey("Escape", true);
		Engine.Frame(0.05f);
		Input.SetKey("Escape", false);
	}

	static string Output(Action action)
	{
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try { action(); } finally { Console.SetOut(console); }
		return output.ToString();
	}

	static ScreenContext Ctx(string name)
	{
		return new ScreenContext { DriverName = name };
	}

	static float Black { get { return Fader.material.GetColor("_AlphaColor").a; } }

	[Fact]
	public void GoToScreenFadesSwapsAndDropsOverlaps()
	{
		UIController c = Ui();
		ScreenBase a = c.GetScreen<ScreenA>(), b = c.GetScreen<ScreenB>();
		c.GoToScreen<ScreenA>(Ctx("a"));
		// This request comes while the first swap is still running and is dropped, so A stays
		// current.
		c.GoToScreen<ScreenB>();
		Run(0.5f);
		Assert.Same(a, c.CurrentScreen);
		Assert.False(Fader.gameObject.activeSelf);

		// With the load screen hidden the fader is used: half black at 0.1 s with A still current,
		// and B in place by 0.25 s.
		c.LoadScreenVisible = false;
		c.GoToScreen<ScreenB>();
		Engine.Frame(0.1f);
		Assert.True(Fader.gameObject.activeSelf);
		Assert.Equal(0.5f, Black, 2);
		Assert.Same(a, c.CurrentScreen);
		Engine.Frame(0.15f);
		Assert.Same(b, c.CurrentScreen);
		Assert.False(a.gameObject.activeSelf);
		Run(0.5f);
		Assert.False(Fader.gameObject.activeSelf || Black > 0f);
		Assert.Equal("ScreenA in a;ScreenA out;ScreenB in ;", Log);

		// TowScreen has no prefab, so the request only prints a message, leaves B shown unfaded,
		// and does not block the next GoToScreen.
		Assert.Contains("cannot find instantiated", Output(() => { c.GoToScreen<TowScreen>(); Run(0.5f); }));
		Assert.True(b.gameObject.activeSelf && !Fader.gameObject.activeSelf);
		c.GoToScreen<ScreenA>();
		Run(0.5f);
		Assert.Same(a, c.CurrentScreen);
	}

	[Fact]
	public void PokeGoBackAndClearScreenStack()
	{
		UIController c = Ui();
		ScreenBase a = c.GetScreen<ScreenA>(), b = c.GetScreen<ScreenB>();
		c.LoadScreenVisible = false;
		Assert.Contains("no screens", Output(c.GoBack));
		c.PokeScreenIntoStack<ScreenA>(Ctx("a"));
		c.PokeScreenIntoStack<ScreenB>(Ctx("b"));
		// Poking swaps at once without a fade; the TowScreen poke only prints a message and
		// changes nothing.
		Output(() => c.PokeScreenIntoStack<TowScreen>());
		Assert.False(a.gameObject.activeSelf);
		Assert.Equal("ScreenA in a;ScreenA out;ScreenB in b;", Log);

		Log = "";
		c.GoBack();
		// The second GoBack comes while the first is running and is ignored; A returns with the
		// context "a" it was poked with.
		c.GoBack();
		Run(0.5f);
		Assert.Equal("ScreenB out;ScreenA in a;", Log);
		Assert.True(a.gameObject.activeSelf && !b.gameObject.activeSelf);

		c.PokeScreenIntoStack<ScreenB>();
		Log = "";
		// Clearing exits only the top screen, B; A already logged its exit when B was poked.
		c.ClearScreenStack();
		Assert.Equal("ScreenB out;", Log);
		Assert.True(c.CurrentScreen == null && !b.gameObject.activeSelf && !Engine.QuitRequested);

		c.PokeScreenIntoStack<ScreenA>();
		c.GoBack();
		Assert.True(Engine.QuitRequested);
		Assert.Same(a, c.CurrentScreen);
	}

	[Fact]
	public void BackKeyGoesOnlyToTheTopmostResponder()
	{
		UIController c = Ui();
		c.PokeScreenIntoStack<ScreenA>();
		c.PokeScreenIntoStack<ScreenB>();
		Popup popup = c.GetWidget<Popup>();
		popup.Show();
		// The popup is now the top responder, so Escape reaches only it and ScreenB stays current.
		Escape();
		Assert.Contains("Popup back;", Log);
		Assert.Same(c.GetScreen<ScreenB>(), c.CurrentScreen);

		// Pushing a responder already present and popping one that is not on top both just warn.
		Assert.Contains("Warning: Trying to push", Output(() => c.PushBackResponder(popup)));
		Assert.Contains("Warning: Trying to pop", Output(() => c.PopBackResponder(c.CurrentScreen)));
		popup.Hide();
		// With the popup gone ScreenB answers and goes back to ScreenA; ScreenA is no responder,
		// so the next Escape requests no quit.
		Escape();
		Assert.Same(c.GetScreen<ScreenA>(), c.CurrentScreen);
		Escape();
		Assert.False(Engine.QuitRequested);
	}

	[Fact]
	public void HudsAndSharedWidgetsAreSingleAndCleanedUp()
	{
		UIController c = Ui();
		HudA hud = c.GetHud<HudA>();
		Assert.Same(hud, c.SetCurrentHud<HudA>());
		HudB hudB = c.SetCurrentHud<HudB>();
		Assert.True(hudB.gameObject.activeSelf && !hud.gameObject.activeSelf);
		// Asking for a type that is not a HUD warns and also hides the current HUD, leaving none.
		Assert.Contains("Can't find HUD", Output(() => c.SetCurrentHud<Popup>()));
		Assert.False(hudB.gameObject.activeSelf);
		Assert.Null(c.CurrentHud);

		Popup popup = c.GetWidget<Popup>();
		Assert.Same(popup, c.GetWidget<Popup>());
		Assert.Contains("Can't find widget", Output(() => Assert.Null(c.GetWidget<HudA>())));
		// GetScreen also looks through the shared widgets, so its miss prints the widget message
		// and SharedScreen is found there, once.
		Assert.Contains("Can't find widget", Output(() => Assert.Null(c.GetScreen<TowScreen>())));
		SharedScreen shared = c.GetScreen<SharedScreen>();
		Assert.Same(shared, c.GetScreen<SharedScreen>());
		Assert.NotNull(shared);

		c.PokeScreenIntoStack<ScreenA>();
		c.SetCurrentHud<HudA>();
		Log = "";
		popup.Show();
		popup.Hide();
		Assert.Equal("modal open;modal closed;", Log);

		c.PokeScreenIntoStack<ScreenB>();
		popup.Show();
		// Cleanup with a popup open prints nothing, even after an Escape, and hides the screen,
		// HUD and popup.
		Assert.Equal("", Output(() => { c.CleanupUiOnSceneTransition(); Escape(); }));
		Assert.Null(c.CurrentScreen);
		Assert.False(popup.gameObject.activeSelf || hud.gameObject.activeSelf || c.GetScreen<ScreenB>().gameObject.activeSelf);
	}

	[Fact]
	public void ButtonGroupsAndScreenButtonsSwitchElements()
	{
		UIController c = Ui();
		var ngui = new GameObject("Ngui") { tag = "Group" };
		ngui.AddComponent<Collider>();
		UIButton button = ngui.AddComponent<UIButton>();
		var plain = new GameObject("Plain") { tag = "Group" };
		Collider collider = plain.AddComponent<Collider>();
		// For an object with a UIButton only the button turns off and its collider stays on; a
		// plain object loses its collider. A tag with no objects reads as enabled.
		c.SetButtonGroupEnabled("Group", false);
		Assert.False(button.isEnabled || collider.enabled || c.IsButtonGroupEnabled("Group"));
		Assert.True(ngui.collider.enabled && c.IsButtonGroupEnabled("Else"));

		c.PokeScreenIntoStack<ScreenA>();
		ScreenA screen = c.GetScreen<ScreenA>();
		c.SetScreenButtonsEnabled<ScreenA>(false);
		Assert.False(screen.AllButtonsEnabled || screen.GetComponentInChildren<UIScrollView>().enabled);
		c.SetScreenButtonsEnabled<ScreenA>(true);
		Assert.True(screen.AllButtonsEnabled && screen.GetComponentInChildren<UIScrollView>().enabled);

		GameObject pressed = Child("Pressed", plain);
		pressed.SetActive(false);
		pressed.AddComponent<UIPlayAnimation>();
		Animation animation = pressed.AddComponent<Animation>();
		animation.AddClip(new AnimationClip { length = 1f }, "Press");
		animation.Play("Press");
		pressed.transform.localScale = Vector3.zero;
		// The child is inactive, yet the call still stops its Press animation and resets its scale
		// to one.
		UIUtil.FixButtonAnimationState(plain);
		Assert.False(animation.IsPlaying("Press"));
		Assert.Equal(Vector3.one, pressed.transform.localScale);
	}

	[Fact]
	public void FadesReachTheirEndStatesAndCallBack()
	{
		UIController c = Ui();
		LoadScreen load = Object.FindObjectOfType<LoadScreen>();
		Assert.Same(c.MainPanel.transform, load.transform.parent);
		Assert.Equal(-490f, load.transform.localPosition.z);
		int calls = 0;
		c.StartCoroutine(c.FadeBlack(false, 0.2f, () => ++calls));
		Run(0.3f);
		Assert.True(Black == 1f && Fader.gameObject.activeSelf);
		c.StartCoroutine(c.FadeBlack(true, 0.2f, () => ++calls));
		Run(0.3f);
		Assert.False(Black > 0f || Fader.gameObject.activeSelf);

		UIPanel panel = load.GetComponent<UIPanel>();
		c.StartCoroutine(c.FadeLoad(false, 0.2f, () => ++calls));
		Run(0.3f);
		Assert.False(c.LoadScreenVisible || panel.alpha > 0f);
		panel.alpha = 0.6f;
		// FadeLoad(true) marks the load screen visible at once and starts from alpha 0, not the
		// 0.6 set before, so 0.1 s into 0.2 s gives 0.5.
		c.StartCoroutine(c.FadeLoad(true, 0.2f, () => ++calls));
		Assert.True(c.LoadScreenVisible);
		Engine.Frame(0.1f);
		Assert.Equal(0.5f, panel.alpha, 2);
		Run(0.3f);
		// A step longer than the duration lands exactly on the target rather than past it.
		c.StartCoroutine(panel.Fade(0f, 0.01f));
		Engine.Frame(0.1f);
		Assert.Equal(0f, panel.alpha);
		Assert.Equal(4, calls);

		panel.alpha = 0.4f;
		// Unlike FadeLoad, panel.Fade starts from the current alpha: 0.4 + (1 − 0.4) × 0.1/0.2 =
		// 0.7.
		c.StartCoroutine(panel.Fade(1f, 0.2f));
		Engine.Frame(0.1f);
		Assert.Equal(0.7f, panel.alpha, 2);

		// Teleporting negates x and y for the local position, puts x and y in clipOffset, and
		// drops z.
		panel.TeleportToPosition(new Vector3(3f, -2f, 5f));
		Assert.Equal(new Vector3(-3f, 2f, 0f), panel.transform.localPosition);
		Assert.Equal(new Vector2(3f, -2f), panel.clipOffset);
	}

	[Fact]
	public void DestroyWhenDoneEmittingWaitsForParticles()
	{
		UIController c = Ui();
		ParticleSystem burst = new GameObject("Burst").AddComponent<ParticleSystem>();
		burst.startLifetime = 1f;
		burst.Play();
		c.DestroyWhenDoneEmitting(burst);
		// With a one second lifetime the burst survives 0.9 s and is destroyed by 1.1 s.
		Engine.Frame(0.9f);
		Assert.True(burst != null);
		Engine.Frame(0.2f);
		Assert.True(burst == null);

		ParticleSystem smoke = new GameObject("Smoke").AddComponent<ParticleSystem>();
		smoke.Play();
		c.DestroyWhenDoneEmitting(smoke);
		// An object deactivated while emitting is destroyed on the next frame without waiting out
		// its particles.
		smoke.gameObject.SetActive(false);
		Engine.Frame(0.1f);
		Assert.True(smoke == null);
	}

	[Fact]
	public void HelpersTimersAndSingletons()
	{
		UIController c = Ui();
		var root = new GameObject("RootMatch");
		GameObject branch = Child("Branch", root), deep = Child("DeepMatch", branch);
		Child("LaterMatch", root);
		// The search skips the root itself, goes depth first so DeepMatch beats the later sibling,
		// and is case-sensitive.
		Assert.Same(deep.transform, root.transform.FindChildSubstringMatch("Match"));
		Assert.Null(root.transform.FindChildSubstringMatch("match"));

		Transform r = root.transform;
		UIButton added = UIUtil.GetOrAddComponentOnGameObject<UIButton>("Branch", r);
		Assert.Same(branch.GetComponent<UIButton>(), added);
		Assert.Same(added, UIUtil.GetOrAddComponentOnGameObject<UIButton>("Branch", r));
		Assert.Null(UIUtil.GetOrAddComponentOnGameObject<UIButton>("Missing", r));

		CultureInfo culture = CultureInfo.CurrentCulture;
		// Invariant culture makes the group separator a comma for the check; the old culture is
		// put back after.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Assert.Equal("1,234,567", UIUtil.ToFormattedString(1234567));
		CultureInfo.CurrentCulture = culture;

		var font = new BMFont();
		font.glyphs.Add(new BMGlyph { index = 'a' });
		font.glyphs.Add(new BMGlyph { index = 'b' });
		Assert.True(UIUtil.CanRenderAllGlyphs(font, "abba"));
		Assert.False(UIUtil.CanRenderAllGlyphs(font, "abc"));

		Assert.Equal(typeof(float), typeof(UIPanel).GetField("alpha").GetPropertyOrFieldType());
		Assert.Equal(typeof(bool), typeof(Timer).GetProperty("Expired").GetPropertyOrFieldType());
		Assert.Null(typeof(Timer).GetMethod("Start").GetPropertyOrFieldType());

		var timer = new Timer(1f);
		Engine.Frame(0.5f);
		Assert.False(timer.Expired);
		Engine.Frame(0.6f);
		Assert.True(timer.Expired);
		timer.Start(1f);
		Assert.False(timer.Expired);
		Engine.Frame(1.1f);
		// Start restarts the countdown, and a zero or negative length is expired from the start.
		Assert.True(timer.Expired && new Timer(0f).Expired && new Timer(-1f).Expired);

		// A second UIController is destroyed as it is added, so Instance stays the first.
		Assert.True(new GameObject("UI 2").AddComponent<UIController>() == null);
		Assert.Same(c, UIController.Instance);

		Single first = new GameObject("First").AddComponent<Single>();
		new GameObject("Other").AddComponent<Single>();
		Assert.Same(first, Single.Instance);
	}

	[Fact]
	public void LanguageSelectionListsAndSetsLanguages()
	{
		Engine.Reset();
		Localization.knownLanguages = new[] { "English", "Deutsch" };
		Localization.language = "Deutsch";
		UIPopupList list = new GameObject("Languages").AddComponent<UIPopupList>();
		list.items.Add("Old");
		list.gameObject.AddComponent<LanguageSelection>();
		// After a frame the list holds the known languages with the current one selected, and
		// choosing an item sets Localization.language.
		Engine.Frame(0.05f);
		Assert.Equal(new[] { "English", "Deutsch" }, list.items);
		Assert.Equal("Deutsch", list.value);
		list.value = "English";
		Assert.Equal("English", Localization.language);

		Localization.knownLanguages = null;
		list = new GameObject("Fixed").AddComponent<UIPopupList>();
		list.items.Add("Old");
		list.gameObject.AddComponent<LanguageSelection>();
		Engine.Frame(0.05f);
		Assert.Equal(new[] { "Old" }, list.items);
	}
}

/*
 * Singleton that owns the UI instances under the main panel and drives navigation between them.
 * Awake creates the load screen, Start instantiates screen and HUD prefabs inactive, and shared
 * widgets are created on first request. Screens form a stack whose top is CurrentScreen;
 * GoToScreen and GoBack run as coroutines that fade to black around the switch unless the load
 * screen is up, and a flag drops new transitions until the running one ends. A separate stack of
 * back-button responders receives the Escape key, and only its top responder is told.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class UIController : MonoSingleton<UIController>
{
    [SerializeField]
    GameObject[] ScreenPrefabs;
    [SerializeField]
    GameObject[] HudPrefabs;
    /// <summary>
    /// Searched by GetScreen and GetWidget for a prefab carrying the requested component when no
    /// instance of that type exists yet.
    /// </summary>
    [SerializeField]
    GameObject[] SharedWidgetPrefabs;
    [SerializeField]
    GameObject LoadScreenPrefab;
    [SerializeField]
    MeshRenderer _faderRenderer;
    [SerializeField]
    UIPanel _mainPanel;

    /// <summary>
    /// Created in Awake, so LoadScreenVisible and FadeLoad need Awake to have run first.
    /// </summary>
    LoadScreen _loadScreen;

    List<ScreenBase> _screens = new List<ScreenBase>();
    /// <summary>
    /// Each entry pairs a screen with the context it was entered with, so GoBackInternal can
    /// re-enter the previous screen with that same context. Nothing stops one screen from being
    /// pushed twice.
    /// </summary>
    readonly Stack<KeyValuePair<ScreenBase, ScreenContext>> _screenStack = new Stack<KeyValuePair<ScreenBase, ScreenContext>>();
    readonly Stack<IBackButtonResponder> _backButtonResponderStack = new Stack<IBackButtonResponder>();
    List<WidgetBase> _huds = new List<WidgetBase>();
    List<WidgetBase> _widgets = new List<WidgetBase>();
    /// <summary>
    /// Set when a GoToScreen or GoBack coroutine starts and cleared at its end; while set, those
    /// two calls return without doing anything.
    /// </summary>
    bool _isScreenTransitioning;
    /// <summary>
    /// Holds the last state set per tag; a tag that was never set reads as enabled in
    /// IsButtonGroupEnabled.
    /// </summary>
    Dictionary<string, bool> _isButtonGroupEnabledDictionary = new Dictionary<string, bool>();

    /// <summary>
    /// Public Methods
    /// </summary>
    public ScreenBase CurrentScreen
    {
        get
        {
            return _screenStack.Count == 0 ? null : _screenStack.Peek().Key;
        }
    }

    public WidgetBase CurrentHud { get; private set; }

    public UIPanel MainPanel
    {
        get
        {
            return _mainPanel;
        }
    }

    public bool LoadScreenVisible
    {
        get
        {
            return _loadScreen.gameObject.activeSelf;
        }
        set
        {
            _loadScreen.gameObject.SetActive(value);
        }
    }

    public bool Initialized { get; set; }
    
    public override void Awake()
    {
        // A second controller destroys its own GameObject at once, so its Start never runs and
        // Instance keeps the first one.
        if (MonoSingleton<UIController>.Instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        base.Awake();

        // The load screen sits under the main panel at its origin and starts visible, so the first
        // screen switches skip the black fades until it is hidden.
        _loadScreen = (Instantiate(LoadScreenPrefab) as GameObject).GetComponent<LoadScreen>();
        _loadScreen.transform.parent = _mainPanel.transform;
        _loadScreen.transform.localPosition = Vector3.zero;
        _loadScreen.transform.localScale = Vector3.one;
        this.LoadScreenVisible = true;

        Initialized = false;
    }

    IEnumerator Start()
    {
        CurrentHud = null;

        // Instantiate Prefabs
        InstantiateUiPrefabs(ScreenPrefabs, ref _screens);
        InstantiateUiPrefabs(HudPrefabs, ref _huds);

        foreach (WidgetBase h in _huds)
        {
            // InstantiateUiPrefabs already gave these z -350 because _huds is a WidgetBase list;
            // this moves HUDs forward to -150.
            h.transform.localPosition = new Vector3(0, 0, -150);
        }
				
        DontDestroyOnLoad(this);
        Initialized = true;
        yield break;
    }

    void Update()
    {
        //Check if the user has pressed the android "back" button or the escape key.
        if (Input.GetKeyDown(KeyCode.Escape) && _backButtonResponderStack.Count > 0)
        {
            _backButtonResponderStack.Peek().BackButtonPressed();
        }
    }

    /// <summary>
    /// Requests are dropped, not queued, while a transition runs, so a second call in the same
    /// frame has no effect.
    /// </summary>
    public void GoToScreen<T>(ScreenContext context = null) where T : ScreenBase
    {
        if (_isScreenTransitioning)
        {
            return;
        }
        _isScreenTransitioning = true;
        // GoToScreenInternal clears the flag at its end, including its early exit when no screen
        // of type T has been instantiated.
        StartCoroutine(GoToScreenInternal<T>(context));
    }

    /// <summary>
    /// Performs the same push as GoToScreenInternal but at once: no fade, no wait, and the
    /// transition flag is neither checked nor set.
    /// </summary>
    public void PokeScreenIntoStack<T>(ScreenContext context = null) where T : ScreenBase
    {
        ScreenBase screenRequested = _screens.FirstOrDefault(s => s is T);
        if (screenRequested == null)
        {
            Debug.Log("Critical error: cannot find instantiated screen of type: " + typeof(T));
            return;
        }

        if (_screenStack.Count > 0)
        {
            KeyValuePair<ScreenBase, ScreenContext> currentScreen = _screenStack.Peek();
            // The covered screen stays on the stack, only exited and deactivated, so going back
            // can return to it.
            currentScreen.Key.ExitScreen();
            currentScreen.Key.gameObject.SetActive(false);
        }

        _screenStack.Push(new KeyValuePair<ScreenBase, ScreenContext>(screenRequested, context));
        screenRequested.gameObject.SetActive(true);
        UIUtil.FixButtonAnimationState(screenRequested.gameObject);
        screenRequested.EnterScreen(context);
    }

    public void GoBack()
    {
        if (_isScreenTransitioning)
        {
            return;
        }

        if (_screenStack.Count <= 0)
        {
            Debug.Log("Can't go back a screen, there are no screens in the stack.");
            return;
        }

        // With exactly one screen left, going back quits the application instead of popping, so
        // GoBack never empties the stack.
        if ( _screenStack.Count > 1 ) {
            _isScreenTransitioning = true;
            StartCoroutine(GoBackInternal());
        } else {
            Application.Quit();
        }
    }
	
    /// <summary>
    /// Looks in _screens first; otherwise instantiates the SharedWidgetPrefabs entry carrying T and
    /// appends it to _screens, so GoToScreen&lt;T&gt; can find a shared screen only after this has
    /// run once.
    /// </summary>
    public T GetScreen<T>() where T : ScreenBase
    {
        // Find an instantiated screen
        ScreenBase screen = _screens.FirstOrDefault(w => w is T);

        // If we didn't find an instantiated screen, perhaps it is a shared screen that needs to be instantiated.
        if (screen == null)
        {
            // Attempt to locate the prefab.
            GameObject widgetPrefab = SharedWidgetPrefabs.FirstOrDefault(p => p.GetComponent<T>() != null);
            if (widgetPrefab == null)
            {
                Debug.Log("Can't find widget with type: " + typeof(T));
                return default(T);
            }

            // Instantiate a new screen. 
            InstantiateUiPrefabs(new[] { widgetPrefab }, ref _screens); // The method automatically parents it to mainPanel.
            return _screens[_screens.Count - 1] as T; // The last one is the screen we just created.
        }

        return screen as T;
    }

    /// <summary>
    /// Widgets are only created here, lazily: the first call for a type instantiates it and later
    /// calls return that same instance.
    /// </summary>
    public T GetWidget<T>() where T : WidgetBase
    {
        // Find an instantiated widget
        WidgetBase widget = _widgets.FirstOrDefault(w => w is T);

        // If we didn't find an instantiated widget, it is a shared widget and needs to be instantiated.
        if (widget == null)
        {
            // Attempt to locate the prefab.
            GameObject widgetPrefab = SharedWidgetPrefabs.FirstOrDefault(p => p.GetComponent<T>() != null);
            if (widgetPrefab == null)
            {
                Debug.Log("Can't find widget with type: " + typeof(T));
                return default(T);
            }

            // Instantiate a new widget. 
            InstantiateUiPrefabs(new[] { widgetPrefab }, ref _widgets); // The method automatically parents it to mainPanel.
            // Added through a WidgetBase list, so the new widget gets z -350 and stays inactive
            // until Show.
            return _widgets[_widgets.Count - 1] as T; // The last one is the widget we just created.
        }

        return widget as T;
    }

    /// <summary>
    /// Searches only the HUDs created in Start and never instantiates; returns null when none
    /// matches.
    /// </summary>
    public T GetHud<T>() where T : WidgetBase
    {
        WidgetBase hud = _huds.FirstOrDefault(h => h is T);
        if (hud == null)
        {
            Debug.Log("Can't find HUD with type: " + typeof(T));
            return default(T);
        }

        return hud as T;
    }

    public T SetCurrentHud<T>() where T : WidgetBase
    {
        // Hide currently active HUD
        if (CurrentHud != null)
        {
            // The old HUD is hidden even if T is not found, so a failed call leaves CurrentHud
            // null.
            CurrentHud.Hide();
            CurrentHud = null;
        }

        T newCurrentHud = GetHud<T>();
        if (newCurrentHud == null)
        {
            return default(T);
        }

        CurrentHud = newCurrentHud;
        CurrentHud.Show();
        return newCurrentHud;
    }

    /// <summary>
    /// Only the top screen gets ExitScreen; screens lower down were already exited when they were
    /// covered.
    /// </summary>
    public void ClearScreenStack()
    {
        if ( _screenStack.Count > 0 ) {
            _screenStack.Peek().Key.ExitScreen();
        }
        _screenStack.Clear();

        // Inactivate screens that could have been left active by clearing the stack.
        _screens.ForEach(screen => screen.gameObject.SetActive(false));
    }
	
	/// <summary>
	/// Performs all logic neccessary to clean up the UI between scene loads.
	/// Will hide all current screens and modals, back button responders, clear the screen
	/// stack, and HUD references.
	/// This should only be called after the new scene and UI have been loaded so screens
	/// and Huds can be sanely shut down.
	/// </summary>
	public void CleanupUiOnSceneTransition()
	{
		// Responders are dropped without being hidden; the Hide calls below then find the stack
		// empty, so PopBackResponder returns quietly instead of warning.
		_backButtonResponderStack.Clear();
		ClearScreenStack();
		
		_huds.ForEach(hud => hud.Hide());
		_widgets.ForEach(widget => widget.Hide());
	}

    /// <summary>
    /// FindGameObjectsWithTag finds only active objects, so buttons on inactive screens keep their
    /// own state; the dictionary still records the request.
    /// </summary>
    public void SetButtonGroupEnabled(string groupTagName, bool groupEnabled)
    {
        _isButtonGroupEnabledDictionary[groupTagName] = groupEnabled;
        var buttons = GameObject.FindGameObjectsWithTag(groupTagName);
        // Objects without a collider are skipped; a UIButton is toggled through isEnabled, and any
        // other object has only its collider toggled.
        foreach (GameObject buttonGO in buttons.Where(buttonGO => buttonGO.collider != null))
        {
            UIButton button = buttonGO.GetComponent<UIButton>();
            if (button != null)
            {
                button.isEnabled = groupEnabled;
            }
            else
            {
                buttonGO.collider.enabled = groupEnabled;
            }
        }
    }

    public bool IsButtonGroupEnabled(string groupTagName)
    {
        if (_isButtonGroupEnabledDictionary.ContainsKey(groupTagName))
        {
            return _isButtonGroupEnabledDictionary[groupTagName];
        }
        return true;
    }

    /// <summary>
    /// Does nothing when no instance of T exists; unlike GetScreen it never instantiates a shared
    /// screen.
    /// </summary>
    public void SetScreenButtonsEnabled<T>(bool screenButtonsEnabled) where T : ScreenBase
    {
        T screenComponent = _screens.FirstOrDefault(s => s is T) as T;
        if( screenComponent != null )
        {
            screenComponent.AllButtonsEnabled = screenButtonsEnabled;
        }
    }

    public void PushBackResponder(IBackButtonResponder responder)
    {
        if (_backButtonResponderStack.Contains(responder))
        {
            Debug.LogWarning("Trying to push a responder on the stack that is already on the stack. Two of the same UI can't be open at once so this doesn't make sense.");
            return;
        }
        _backButtonResponderStack.Push(responder);
    }

    public void PopBackResponder(IBackButtonResponder responder)
    {
        if (_backButtonResponderStack.Count == 0)
        {
            return;
        }

        // A responder below the top stays on the stack, so responders must be popped in reverse
        // order of pushing.
        if (_backButtonResponderStack.Peek() != responder)
        {
            Debug.LogWarning("Trying to pop a responder off the stack that isn't at the top of the stack.");
            return;
        }
        _backButtonResponderStack.Pop();
    }

    public void DestroyWhenDoneEmitting(ParticleSystem pSys)
    {
        StartCoroutine(DestroyWhenDoneEmittingInternal(pSys));
    }

    /// <summary>
    /// Fades the black image in/out
    /// </summary>
    /// <param name='fadeIn'>
    /// Fade in.
    /// </param>
    public IEnumerator FadeBlack(bool fadeIn, float time, System.Action onComplete = null)
    {
        // Fading in goes from opaque black to clear and deactivates the fader at the end; fading
        // out leaves it active and opaque.
        _faderRenderer.gameObject.SetActive(true);

        float endTime = Time.time + time;

        Color colorStart = fadeIn ? Color.black : new Color(0, 0, 0, 0);
        Color colorEnd = fadeIn ? new Color(0, 0, 0, 0) : Color.black;

        _faderRenderer.material.SetColor("_AlphaColor", colorStart);
        // A time of zero or less skips the loop and sets colorEnd at once.
        while (Time.time < endTime)
        {
            // With time 0.2 and 0.05 s elapsed, tweenValue is 1 - 0.15 / 0.2 = 0.25.
            float tweenValue = 1f - ((endTime - Time.time) / time); // 0-1

            _faderRenderer.material.SetColor("_AlphaColor", Color.Lerp(colorStart, colorEnd, tweenValue));

            yield return false;
        }

        _faderRenderer.material.SetColor("_AlphaColor", colorEnd);

        if (fadeIn)
        {
            _faderRenderer.gameObject.SetActive(false);
        }

        if(onComplete != null)
        {
            onComplete();
        }
    }

    public IEnumerator FadeLoad(bool fadeIn, float time, System.Action onComplete = null)
    {
        UIPanel loadScreenPanel = _loadScreen.GetComponent<UIPanel>();
        // The start alpha is forced first, so a partly faded panel jumps to 0 or 1 before
        // tweening.
        loadScreenPanel.alpha = fadeIn ? 0f : 1f;

        if (fadeIn)
        {
            // Activated before fading in so it shows while alpha rises; when fading out it is
            // deactivated only after reaching 0.
            LoadScreenVisible = true;
        }

        // For times under 0.016 s, Fade sets the end alpha at once.
        yield return StartCoroutine(loadScreenPanel.Fade(fadeIn ? 1f : 0f, time));

        if (!fadeIn)
        {
            LoadScreenVisible = false;
        }

        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Private Methods
    /// </summary>
    IEnumerator GoToScreenInternal<T>(ScreenContext context = null) where T : ScreenBase
    {
        ScreenBase screenRequested = _screens.FirstOrDefault(s => s is T);
        if (screenRequested == null)
        {
            Debug.LogError("Critical error: cannot find instantiated screen of type: " + typeof(T));
            _isScreenTransitioning = false;
            yield break;
        }

        // With the load screen visible both fades are skipped; otherwise the switch takes about
        // 0.2 + 0.01 + 0.2 = 0.41 s plus frame time.
        if (!LoadScreenVisible)
        {
            yield return StartCoroutine(FadeBlack(false, 0.2f, null));
        }

        if (_screenStack.Count > 0)
        {
            KeyValuePair<ScreenBase, ScreenContext> currentScreen = _screenStack.Peek();
            currentScreen.Key.ExitScreen();
            currentScreen.Key.gameObject.SetActive(false);
        }

        _screenStack.Push(new KeyValuePair<ScreenBase, ScreenContext>(screenRequested, context));
        screenRequested.gameObject.SetActive(true);
        UIUtil.FixButtonAnimationState(screenRequested.gameObject);
        screenRequested.EnterScreen(context);

        yield return new WaitForSeconds(0.01f);

        if (!LoadScreenVisible)
        {
            yield return StartCoroutine(FadeBlack(true, 0.2f, null));
        }

        _isScreenTransitioning = false;
    }

    /// <summary>
    /// Relies on GoBack having checked that at least two entries exist, so the Peek after the Pop
    /// still finds a screen.
    /// </summary>
    IEnumerator GoBackInternal()
    {
        if (!LoadScreenVisible)
        {
            yield return StartCoroutine(FadeBlack(false, 0.2f, null));
        }

        KeyValuePair<ScreenBase, ScreenContext> currentScreen = _screenStack.Pop();
        currentScreen.Key.ExitScreen();
        currentScreen.Key.gameObject.SetActive(false);

        //  Go Back to previous screen.
        KeyValuePair<ScreenBase, ScreenContext> screenReturningTo = _screenStack.Peek();
        screenReturningTo.Key.gameObject.SetActive(true);
        UIUtil.FixButtonAnimationState(screenReturningTo.Key.gameObject);
        screenReturningTo.Key.EnterScreen(screenReturningTo.Value);

        if (!LoadScreenVisible)
        {
            yield return StartCoroutine(FadeBlack(true, 0.2f, null));
        }

        _isScreenTransitioning = false;
    }

    IEnumerator DestroyWhenDoneEmittingInternal(ParticleSystem particleSystem)
    {
        // IsAlive(true) also counts child systems; the loop also stops when the object is
        // deactivated, and the whole GameObject is destroyed either way.
        while (particleSystem.gameObject.activeInHierarchy && particleSystem.IsAlive(true))
        {
            yield return false;
        }

        Destroy(particleSystem.gameObject);
    }

    /// <summary>
    /// Each instance is parented to the main panel with unit scale and the prefab's local position,
    /// its T component is appended to the list, and the instance is left inactive.
    /// </summary>
    void InstantiateUiPrefabs<T>(IEnumerable<GameObject> prefabEnumerable, ref List<T> instantiatedReferenceList) where T : Component
    {
        foreach (GameObject widgetPrefab in prefabEnumerable)
        {
            GameObject instantiatedWidget = Instantiate(widgetPrefab) as GameObject;
            if (instantiatedWidget == null)
            {
                Debug.LogError("Missing screen prefab.");
                continue;
            }

            instantiatedWidget.transform.parent = _mainPanel.transform;
            instantiatedWidget.transform.localScale = Vector3.one;
            instantiatedWidget.transform.localPosition = widgetPrefab.transform.localPosition;

            T instantiatedScreenComponent = instantiatedWidget.GetComponent<T>();
            instantiatedReferenceList.Add(instantiatedScreenComponent);
            // The exact type test means only the WidgetBase lists (_huds, _widgets) get z -350;
            // screens keep the prefab's z.
            if (typeof(T) == typeof(WidgetBase))
            {
                instantiatedWidget.transform.localPosition = new Vector3(instantiatedWidget.transform.localPosition.x, 
                                                                         instantiatedWidget.transform.localPosition.y, 
                                                                         -350);
            }
            instantiatedWidget.SetActive(false);
        }
    }
}

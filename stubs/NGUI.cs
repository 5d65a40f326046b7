// Stand-in for the NGUI widget library: only the members the game's scripts call. Nothing is drawn;
// a click arrives as the OnClick message that NGUI's event system sends to the clicked object.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public float alpha = 1f;
	public Vector2 clipOffset;
}

public class UIButton : MonoBehaviour
{
	public bool isEnabled = true;
}

public class UILabel : MonoBehaviour
{
	public string text = "";
}

public class UIScrollView : MonoBehaviour
{
}

public class UIPlayAnimation : MonoBehaviour
{
}

public class UIRoot : MonoBehaviour
{
	public static List<UIRoot> list = new List<UIRoot>();

	public int manualHeight = 720;

	void Awake() { list.Add(this); }
	void OnDestroy() { list.Remove(this); }
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	void OnClick()
	{
		if (onClick != null)
			onClick(gameObject);
	}

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}
}

public class EventDelegate
{
	public delegate void Callback();

	readonly Callback _callback;

	public EventDelegate(Callback call)
	{
		_callback = call;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		var eventDelegate = new EventDelegate(callback);
		list.Add(eventDelegate);
		return eventDelegate;
	}

	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate eventDelegate in list.ToArray())
			eventDelegate._callback();
	}
}

public class UIPopupList : MonoBehaviour
{
	/// <summary>
	/// The list whose change is being reported, while onChange runs.
	/// </summary>
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	string _selection;

	public string value
	{
		get { return _selection; }
		set
		{
			if (_selection == value)
				return;

			_selection = value;
			UIPopupList previous = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = previous;
		}
	}
}

public static class Localization
{
	public static string[] knownLanguages;
	public static string language;
}

public class BMGlyph
{
	public int index;
}

public class BMFont
{
	public List<BMGlyph> glyphs = new List<BMGlyph>();
}

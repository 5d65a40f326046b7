/*
 * A popup with yes and no buttons and a countdown label. Either button hides the popup first, then
 * raises MadeChoiceToContinue with true for yes or false for no.
 */
using System;
using UnityEngine;

public class ContinuePopup : WidgetBase
{
	[SerializeField] 
	private UIButton _yesButton;
	
	[SerializeField] 
	private UIButton _noButton;

	[SerializeField] 
	private UILabel _timeLeftLabel;

	private string _lastTime;

	public event Action<bool> MadeChoiceToContinue;

	protected override void Awake()
	{
		base.Awake();
		UIEventListener.Get(_yesButton.gameObject).onClick += delegate
		{
			Hide();
			if (MadeChoiceToContinue != null)
				MadeChoiceToContinue(true);
		};
		UIEventListener.Get(_noButton.gameObject).onClick += delegate
		{
			Hide();
			if (MadeChoiceToContinue != null)
				MadeChoiceToContinue(false);
		};
	}

	public void SetTimeDisplay(string time)
	{
		_timeLeftLabel.text = time;

		// Comparing against the previous text means a tick only plays when the shown value
		// changes: "12" then "12" is silent, and "11" ticks.
		if (time != _lastTime)
		{
			MonoSingleton<JankyAudio>.Instance.Play("dbus-countdown");
		}

		_lastTime = time;
	}
}

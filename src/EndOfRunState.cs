/*
 * Handles what happens between runs. Enter disables and resets the bus, then picks a mode from the
 * property bag: first-time name entry seeded with "JOCKO", a tow screen that waits for a confirm
 * press, or otherwise the continue popup. Update ignores input during the first second after Enter
 * and after a choice is made. Otherwise it drives the active mode: editing the name buffer,
 * skipping the tow screen, or counting the popup down from 12 seconds. Continuing fades to black
 * and enters DrivingState; a timeout or a no answer plays a sound and returns to TitleState.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class EndOfRunState : IState
{
	private enum Mode
	{
		WaitingForTowScreenSkip, // state transition refactor is forcing this additional state currently
		NameEntry,
		ChooseToContinue
	}
	
	private Mode _curMode;

	/// <summary>
	/// Holds the name being typed; Update caps it at ten characters.
	/// </summary>
	private StringBuilder _nameStringBuilder = new StringBuilder(10);
	/// <summary>
	/// Set when a choice is made, so Update stops reading input while the transition runs.
	/// </summary>
	private bool _transitioningOut;
	/// <summary>
	/// Seconds left on the continue popup; it is set to 12 when the popup appears and lowered by
	/// each frame's delta time.
	/// </summary>
	private float _continueTimeLeft;

	/// <summary>
	/// Update returns early until this time, one second after Enter.
	/// </summary>
	private float _enterBlockDelayEndTime;

	public override void Enter(IDictionary<string, string> propertyBag)
	{
		_enterBlockDelayEndTime = Time.time + 1f;
		
		// Show the monitor quad
		if (Controller.Player.IsVR)
			GameObject.Find("BusController(Clone)/OVRCameraController_DesertBus(Clone)/CenterEyeAnchor/Quad").GetComponent<MeshRenderer>().enabled = true;

		BusController busController = Object.FindObjectOfType<BusController>();
		busController.IsControlEnabled = false;
		busController.Reset();
    
		var screenContext = new ScreenContext();
    
		bool requestedNewScreen = false;
		if (propertyBag != null)
		{
			if (propertyBag.ContainsKey("first_time"))
			{
				// A first-time entry clears the name, the points and the accumulated road time.
				Controller.Player.Name = string.Empty;
				Controller.Player.Points = 0;
				Controller.Player.TotalTimeTraveled = new System.DateTime();

				screenContext.Points = 0;
				screenContext.RoadTime = "0:00";
        
				_curMode = Mode.NameEntry;
				// The builder is reused across entries, so it is emptied before the default name
				// goes in.
				_nameStringBuilder.Remove(0, _nameStringBuilder.Length);
				_nameStringBuilder.Append("JOCKO");
				screenContext.DriverName = "JOCKO";
        
				UIController.Instance.GoToScreen<NameEntryAndScoreScreen>(screenContext);
				requestedNewScreen = true;
			}
			else if (propertyBag.ContainsKey("was_towed"))
			{
				UIController.Instance.GoToScreen<TowScreen>();
				_curMode = Mode.WaitingForTowScreenSkip;
				requestedNewScreen = true;
			}
		}

		// With neither key set (for example after DrivingState reaches its goal and passes no
		// bag), the flow goes straight to the continue popup.
		if (!requestedNewScreen)
			GoToContinuePopup();
        
		_transitioningOut = false;
	}
  
	private void GoToContinuePopup()
	{
		var screenContext = new ScreenContext();
		screenContext.DriverName = Controller.Player.Name;
		screenContext.Points = Controller.Player.Points;
		// Formats the accumulated time as hours and minutes; 1 hour 5 minutes of driving shows
		// "01:05".
		screenContext.RoadTime = Controller.Player.TotalTimeTraveled.ToString("HH:mm");
        
		_curMode = Mode.ChooseToContinue;
		UIController.Instance.GoToScreen<NameEntryAndScoreScreen>(screenContext);
      
		// Little delay so screen can set state
		UIController.Instance.StartCoroutine(SmallDelayThenShowContinue());
	}

	public override void Update()
	{
		if (_transitioningOut || Time.time < _enterBlockDelayEndTime)
			return;

		switch (_curMode)
		{
			case Mode.WaitingForTowScreenSkip:
				// Waiting for A, enter, or mouse0
				if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown("joystick button 0") || Input.GetMouseButtonDown(0))
				{
					GoToContinuePopup();
				}
				break;
			case Mode.NameEntry:
				// if you press A, go right to gameplay!
				if (Input.GetKey("joystick button 0"))
				{
					Controller.Player.Name = _nameStringBuilder.ToString();
					OnMadeContinueChoice(true);
					return;
				}

				// Do we have a char?
				string inputString = Input.inputString;
				// inputString holds the characters typed this frame. Backspace removes the last
				// one, return or newline commits the name, and printable ASCII from 32 to 126 is
				// appended.
				foreach (char c in inputString)
				{
					if (c == '\b' && _nameStringBuilder.Length > 0)
					{
						_nameStringBuilder.Remove(_nameStringBuilder.Length - 1, 1);
					}
					else if ((c == '\n') || (c == '\r'))
					{
						Controller.Player.Name = _nameStringBuilder.ToString();
						OnMadeContinueChoice(true);
					}
					else if (c >= 32 && c <= 126)
					{
						// Once the buffer holds ten characters, the rest of this frame's input is
						// dropped.
						if (_nameStringBuilder.Length == 10)
							return;

						_nameStringBuilder.Append(c);
					}
				}

				// Update label
				UIController.Instance.GetScreen<NameEntryAndScoreScreen>().UpdateNameLabel(_nameStringBuilder.ToString());

				break;

			case Mode.ChooseToContinue:
				// Update time out popup
				if (!UIController.Instance.GetWidget<ContinuePopup>().gameObject.activeSelf)
					return;

				_continueTimeLeft -= Time.deltaTime;
				// Rounding up means 11.3 seconds shows "12", so the label and its tick change once
				// per second.
				UIController.Instance.GetWidget<ContinuePopup>().SetTimeDisplay(Mathf.Ceil(_continueTimeLeft).ToString());

				if (_continueTimeLeft <= 0f)
				{
					// You didn't last long!
					UIController.Instance.GetWidget<ContinuePopup>().Hide();
					OnMadeContinueChoice(false);
				}
				break;
		}
	}

	public override void Exit()
	{
		// Removes the handler that SmallDelayThenShowContinue adds once the popup is shown.
		UIController.Instance.GetWidget<ContinuePopup>().MadeChoiceToContinue -= OnMadeContinueChoice;
	}

	private void OnMadeContinueChoice(bool choseToContinue)
	{
		_transitioningOut = true;
		// Copies the player's name in upper case onto the driver-name text object attached to the
		// bus.
		GameObject.Find("BusController(Clone)/Text_DriverName(Clone)").GetComponent<TextMesh>().text = Controller.Player.Name.ToUpper();
		if (choseToContinue)
		{
			UIController.Instance.StartCoroutine(TransitionToGame());
		}
		else
		{
			MonoSingleton<JankyAudio>.Instance.Play("dbus-timeover");
			Controller.ChangeState<TitleState>();
		}
	}

	private IEnumerator SmallDelayThenShowContinue()
	{
		yield return new WaitForSeconds(0.2f);
		_continueTimeLeft = 12f;
		UIController.Instance.GetWidget<ContinuePopup>().Show();
		UIController.Instance.GetWidget<ContinuePopup>().SetTimeDisplay("12");
		// The handler is attached after Show; each path out of this state goes through Exit, which
		// detaches it.
		UIController.Instance.GetWidget<ContinuePopup>().MadeChoiceToContinue += OnMadeContinueChoice;
	}

	private IEnumerator TransitionToGame()
	{
		// Waits for the fade to black to finish before clearing screens and changing state, then
		// starts the fade back in without waiting for it.
		yield return UIController.Instance.StartCoroutine(UIController.Instance.FadeBlack(false, 0.2f));
		UIController.Instance.ClearScreenStack();
		Controller.ChangeState<DrivingState>();
		UIController.Instance.StartCoroutine(UIController.Instance.FadeBlack(true, 0.2f));
	}
}

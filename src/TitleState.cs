/*
 * Runs the title phase. A first-time entry shows the simulator screen until a 5-second timer
 * expires, then the title screen; any other entry shows the title screen directly. A confirm press
 * skips the simulator screen, or on the title screen starts play. Play, by button or key, enters
 * EndOfRunState with "first_time", which opens name entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class TitleState : IState
{
	private Timer _timer = new Timer(0f);

	public override void Enter(IDictionary<string, string> propertyBag)
	{
		if (propertyBag != null && propertyBag.ContainsKey("first_time") )
		{
			_timer.Start(5f);
			UIController.Instance.GoToScreen<SimulatorScreen>();
		}
		else
		{
			UIController.Instance.GoToScreen<TitleScreen>();
		}

		UIController.Instance.StartCoroutine(UIController.Instance.FadeLoad(false, 0.2f));
		// The handler is attached even when the simulator screen is current; Exit detaches it.
		UIController.Instance.GetScreen<TitleScreen>().PlayClickedEvent += OnPlayClicked;
		MonoSingleton<JankyAudio>.Instance.Play("db_guitar_intro");
	}

	public override void Update()
	{
		if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown("joystick button 0") || Input.GetMouseButtonDown(0))
		{
			if (UIController.Instance.CurrentScreen is SimulatorScreen)
			{
				UIController.Instance.GoToScreen<TitleScreen>();
			}
			else
			{
				OnPlayClicked();
			}
		} 
		else if (_timer.Expired && UIController.Instance.CurrentScreen is SimulatorScreen)
		{
			UIController.Instance.GoToScreen<TitleScreen>();
		} 
	}

	public override void Exit()
	{
		UIController.Instance.GetScreen<TitleScreen>().PlayClickedEvent -= OnPlayClicked;
	}

	private void OnPlayClicked()
	{
		Controller.ChangeState<EndOfRunState>(new Dictionary<string, string> { { "first_time", "yes" } });
	}
}

/*
 * Runs the driving phase. Enter resets the bus, reads the distance goal and starts an intro
 * coroutine; that coroutine plays the ignition sounds, sweeps the heat gauge, and only then
 * switches from Ignition to Driving and enables control. While Driving, Update adds frame time to
 * the player's road time. It hands off to TowingState once the bus has stayed stopped past the tow
 * wait, or to EndOfRunState with one extra point once the goal distance is reached. The looping
 * engine sound is shared by the coroutine, Update and Exit, and each of the latter two stops it
 * and clears the reference.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DrivingState : IState
{
	public const float IGNITION_TIME_SECONDS = 25f;
	/// <summary>
	/// Seconds that BusStopTime must lie in the past before the bus gets towed.
	/// </summary>
	public const float TOW_WAIT_TIME_SECONDS = 15f;

	private BusController _busController;
	private float _distanceTargetMiles;
	private AudioSource _engineSource;

	private eDriveState _driveState;

	public override void Enter(IDictionary<string, string> propertyBag)
	{
		_busController = Object.FindObjectOfType<BusController>();
		_busController.Reset();
		_driveState = eDriveState.Ignition;

		UIController.Instance.StartCoroutine(IntroAudio());

		if (propertyBag != null)
		{
			// Distance required will only not be specified when simulating the drive screen in the editor.
			_distanceTargetMiles = propertyBag.ContainsKey("distance_required")
				                       ? float.Parse(propertyBag["distance_required"])
				                       : 360f;
		}
		else
		{
			_distanceTargetMiles = 360f;
		}

		// Hide the monitor quad
		if (Controller.Player.IsVR)
			GameObject.Find("BusController(Clone)/OVRCameraController_DesertBus(Clone)/CenterEyeAnchor/Quad").GetComponent<MeshRenderer>().enabled = false;
	}

	public override void Update()
	{
		//  Re-center VR POV
		if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown("joystick button 3"))
		{
			if (OVRManager.display != null)
				OVRManager.display.RecenterPose();
		}

		switch (_driveState)
		{
			case eDriveState.Driving:
				Controller.Player.TotalTimeTraveled = Controller.Player.TotalTimeTraveled.AddSeconds(Time.deltaTime);
				// A BusStopTime of zero is read as not stopped. For a stop at time 100, the tow
				// starts on the first frame after time 115.
				if (_busController.BusStopTime > 0 
					&& _busController.BusStopTime + TOW_WAIT_TIME_SECONDS < Time.time)
				{
					if (_engineSource != null)
					{
						_engineSource.Stop();
						_engineSource = null;
					}

					MonoSingleton<JankyAudio>.Instance.Play("dbus-die");
					Controller.ChangeState<TowingState>();
				}

				// Reaching the goal adds one point before the state changes.
				if (_busController.TotalDistanceTraveled >= _distanceTargetMiles)
				{
					Controller.Player.Points++;
					MonoSingleton<JankyAudio>.Instance.Play("dbus-point");
					Controller.ChangeState<EndOfRunState>();
				}


				break;
		}
	}

	public override void Exit()
	{
		if (_engineSource != null)
		{
			_engineSource.Stop();
			_engineSource = null;
		}
	}

	private IEnumerator IntroAudio()
	{
		// Play start sounds
		AudioSource source = MonoSingleton<JankyAudio>.Instance.Play("dbus-start");
		// Three ignition attempts follow, each cut off after its wait and separated by short
		// pauses, before the engine loop starts.
		yield return new WaitForSeconds(2f);
		source.Stop();
		yield return new WaitForSeconds(0.2f);
		source = MonoSingleton<JankyAudio>.Instance.Play("dbus-start");
		yield return new WaitForSeconds(2f);
		source.Stop();
		yield return new WaitForSeconds(0.3f);
		source = MonoSingleton<JankyAudio>.Instance.Play("dbus-start");
		yield return new WaitForSeconds(2.35f);
		_engineSource = MonoSingleton<JankyAudio>.Instance.Play("dbus-engine", true);
		// Tell the bus controller to strain the heat gauge
		float endTime = Time.time + 17f;
		while (Time.time < endTime)
		{
			_busController.SlamHeatGauge((1f - (endTime - Time.time) / 17f));
			yield return false;
		}


		// Flick back on	
		MonoSingleton<JankyAudio>.Instance.Play("dbus-gas");
		endTime = Time.time + 0.5f;
		while (Time.time < endTime)
		{
			// Here the gauge falls back from 1 to 0 over half a second.
			_busController.SlamHeatGauge((endTime - Time.time) / 0.5f);
			yield return false;
		}

		// Only from this point does Update's Driving case run, so the stop and distance checks
		// begin after the intro ends.
		_driveState = eDriveState.Driving;

		_busController.IsControlEnabled = true;
		yield break;
	}

	private enum eDriveState
	{
		Ignition,
		Driving
	}
}

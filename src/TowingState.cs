/*
 * Plays the tow sequence after the bus stalls, stepping Update through Wait, Sounds,
 * LightsAndHookup and Towing while adding frame time to the road time. After a 20-second wait, a
 * tow truck appears at z -300 and glides to z -10 over 18 seconds while the tow sound plays. Tow
 * lights then attach to the bus. When the tow sound ends, control returns with IsTowing set, and
 * the truck tracks the bus's x. Once the bus's distance is zero or below, EndOfRunState is entered
 * with "was_towed", and Exit stops the engine loop and destroys the truck and lights.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class TowingState : IState
{
	private const float TOW_WAIT_TIME_SECONDS = 20f;
	private const float TOW_SOUNDS_TIME_SECONDS = 18f;
	private const float TOW_HOOKUP_TIME_SECONDS = 40f;

	private BusController _busController;
	private eTowingState _towingState;
	/// <summary>
	/// The time at which the Wait and Sounds steps advance.
	/// </summary>
	private float _nextStateEndTime;
	private GameObject _towingLightsGameObject;
	private AudioSource _engineAudio;
	private AudioSource _towAudio;
	
	private GameObject _towTruck;

	private enum eTowingState
	{
		Wait,
		Sounds,
		LightsAndHookup,
		Towing
	}

    public override void Enter(IDictionary<string, string> propertyBag)
	{
		_busController = Object.FindObjectOfType<BusController>();
		_busController.IsControlEnabled = false;
		_towingState = eTowingState.Wait;

		_nextStateEndTime = Time.time + TOW_WAIT_TIME_SECONDS;
    }

	public override void Update()
	{
		Controller.Player.TotalTimeTraveled = Controller.Player.TotalTimeTraveled.AddSeconds(Time.deltaTime);

		GameObject resource;
		switch (_towingState)
		{
			case eTowingState.Wait:
				if (Time.time >= _nextStateEndTime)
				{
					_towingState = eTowingState.Sounds;
					_nextStateEndTime = Time.time + TOW_SOUNDS_TIME_SECONDS;

					_towAudio = MonoSingleton<JankyAudio>.Instance.Play("db_tow_sequence");				
				    _towTruck = Object.Instantiate(Resources.Load<GameObject>("Models/Bus_Tow01")) as GameObject;			    
				    // The truck is placed at the bus's x, at ground level, far down the z axis,
				    // and turned 180 degrees.
				    _towTruck.transform.position = new Vector3(_busController.transform.position.x, 0f, -300);
				    _towTruck.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
				    // The coroutine runs on UIController, because a state has no MonoBehaviour of
				    // its own to start it.
				    UIController.Instance.StartCoroutine(InterpolateTowTruckToPos(new Vector3(_busController.transform.position.x, 0f, -10f), TOW_SOUNDS_TIME_SECONDS));

				}

				break;
			case eTowingState.Sounds:
				if (Time.time >= _nextStateEndTime)
				{
					_towingState = eTowingState.LightsAndHookup;
					_nextStateEndTime = Time.time + TOW_HOOKUP_TIME_SECONDS;

					resource = Resources.Load<GameObject>("Towing_Lights");
					_towingLightsGameObject = Object.Instantiate(resource) as GameObject;
					_towingLightsGameObject.transform.parent = _busController.transform;
					
					_towingLightsGameObject.transform.localPosition = resource.transform.position;
				}

				break;
			case eTowingState.LightsAndHookup:
				// The hookup step lasts until the tow audio stops playing, whatever its length.
				if (!_towAudio.isPlaying)
				{
					_towAudio = null;
					_engineAudio = MonoSingleton<JankyAudio>.Instance.Play("dbus-engine", true);
					_towingState = eTowingState.Towing;
					_busController.IsControlEnabled = true;
					_busController.IsTowing = true;
				}
				break;

			case eTowingState.Towing:
				// Only x follows the bus; the truck keeps its y and z.
				_towTruck.transform.position = new Vector3(_busController.transform.position.x, _towTruck.transform.position.y, _towTruck.transform.position.z);
				// The tow ends once the bus's total distance is zero or below.
				if (_busController.TotalDistanceTraveled <= 0f)
				{
					Controller.ChangeState<EndOfRunState>(new Dictionary<string, string>{ {"was_towed", "yes"}});	
				}
				break;
		}
	}

	public override void Exit()
	{
		_engineAudio.Stop();
		_engineAudio = null;
		Object.Destroy(_towingLightsGameObject);
		_towingLightsGameObject = null;
		_busController.IsTowing = false;
		Object.Destroy(_towTruck);
		_towTruck = null;
	}

    private IEnumerator InterpolateTowTruckToPos(Vector3 target, float timeSeconds)
    {
        Vector3 startPos = _towTruck.transform.position;
        float endTime = Time.time + timeSeconds;
        while (Time.time < endTime)
        {
            // Progress runs from 0 to 1 over the duration. With 9 of 18 seconds gone it is 0.5,
            // and Smooth puts the truck halfway, at z -155.
            _towTruck.transform.position = Smooth(startPos, target, (1f - (endTime - Time.time) / timeSeconds));
            yield return false;
        }
    }

	public Vector3 Smooth(Vector3 start, Vector3 end, float amount)
	{
		// The amount is clamped to 0 to 1, then eased as 3t² - 2t³; for example 0.25 becomes
		// 0.0625 × 2.5 = 0.15625.
		amount = (amount > 1f) ? 1f : amount;
	    amount = (amount < 0f) ? 0f : amount;
		amount = amount * amount * (3 - 2 * amount);
		return start + (end - start)*amount;
	}
}

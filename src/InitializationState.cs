/*
 * Builds the scene at startup and then hands over. Enter instantiates the bus controller and
 * parents the bus model, title text and driver-name text under it. It also disables control, links
 * the bus to the scene's RoadSegmentController, and adds cameras chosen by the "cameratype" key.
 * The first Update switches to TitleState with "first_time", so this state lasts one frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class InitializationState : IState
{
	public override void Enter(IDictionary<string, string> propertyBag)
	{
		// Instantiate, and initialize everything here
		GameObject busController = Object.Instantiate(Resources.Load<GameObject>("BusController")) as GameObject;
		
		// The bus model sits at the controller's origin and plays the door-close animation once,
		// instead of any automatic animation.
		GameObject busGameObject = Object.Instantiate(Resources.Load<GameObject>("Models/TheBus")) as GameObject;
		busGameObject.transform.parent = busController.transform;
		busGameObject.transform.localPosition = Vector3.zero;
		busGameObject.transform.localRotation = Quaternion.identity;
		busGameObject.animation.playAutomatically = false;
		busGameObject.animation.Play("Door_Close");

		BusController bc = busController.GetComponent<BusController>();
		bc.IsControlEnabled = false;
		Object.FindObjectOfType<RoadSegmentController>().BusControl = bc;

		// Eww, manual hack
		GameObject yourDriverTitleTextPrefab = Resources.Load<GameObject>("Text_YourDriverTitle");
		GameObject yourDriverTitleTextObject = Object.Instantiate(yourDriverTitleTextPrefab) as GameObject;
		yourDriverTitleTextObject.transform.parent = busController.transform;
		// The prefab's own position is reused as the offset under the bus controller; the driver
		// name text and the cameras follow the same pattern.
		yourDriverTitleTextObject.transform.localPosition = yourDriverTitleTextPrefab.transform.position;

		// Stick yourname text here
		GameObject driverNameTextPrefab = Resources.Load<GameObject>("Text_DriverName");
		GameObject driverNameTextObject = Object.Instantiate(driverNameTextPrefab) as GameObject;
		driverNameTextObject.transform.parent = busController.transform;
		driverNameTextObject.transform.localPosition = driverNameTextPrefab.transform.position;

		// Here the bag must not be null, because the key is looked up with no null check.
		if (propertyBag.ContainsKey("cameratype"))
		{
			// "standard" adds the standard camera and makes the UI camera render to the screen
			// instead of a render texture. "vr" marks the player as VR and adds the VR rig. "both"
			// adds both cameras. Any other value adds no camera.
			switch (propertyBag["cameratype"])
			{
				case "standard":
					AddStandardCamera(busController.transform);
					//Customize out the render texture on the camera for the screen
					GameObject.Find("UI Root/Camera").GetComponent<Camera>().targetTexture = null;
					break;
				case "vr":
					Controller.Player.IsVR = true;
					AddVRCamera(busController.transform);
					break;
				case "both":
					AddStandardCamera(busController.transform);
					AddVRCamera(busController.transform);
					break;
			}
		}
		else
		{
			AddStandardCamera(busController.transform);
		}
	}

	public override void Update()
	{
		// ChangeState runs this state's Exit and then TitleState's Enter with the first-time flag.
		Controller.ChangeState<TitleState>(new Dictionary<string, string> { { "first_time", "yes" } });
		
	}

	public override void Exit()
	{
	}

	private void AddStandardCamera(Transform parent)
	{
		GameObject cameraPrefab = Resources.Load<GameObject>("StandardCamera");
		GameObject standardCamera = Object.Instantiate(cameraPrefab) as GameObject;
		standardCamera.transform.parent = parent;
		standardCamera.transform.localPosition = cameraPrefab.transform.position;
	}

	private void AddVRCamera(Transform parent)
	{
		GameObject vrCameraPrefab = Resources.Load<GameObject>("OVRCameraController_DesertBus");
		GameObject vrCameraController = Object.Instantiate(vrCameraPrefab) as GameObject;
		vrCameraController.transform.parent = parent;
		vrCameraController.transform.localPosition = vrCameraPrefab.transform.position;

		GameObject gamePump = GameObject.Find("GamePump");
		// The mirror mode is copied from the GamePump component only when that object, its
		// component and the OVR manager all exist.
		if (gamePump != null && OVRManager.instance != null)
		{
			GamePump pump = gamePump.GetComponent<GamePump>();
			if (pump != null)
				OVRManager.display.mirrorMode = pump.Mirror;
		}
	}
}

// Stand-in for the VR headset SDK's OVRManager: no headset is here, so the display only keeps its
// mirror mode and logs when the view is recentred.
using UnityEngine;

public class OVRDisplay
{
	public bool mirrorMode { get; set; }

	public void RecenterPose()
	{
		Debug.Log("Headset view recentred");
	}
}

public class OVRManager : MonoBehaviour
{
	public static OVRManager instance { get; private set; }
	public static OVRDisplay display { get; private set; }

	void Awake()
	{
		instance = this;
		display = new OVRDisplay();
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
			display = null;
		}
	}
}

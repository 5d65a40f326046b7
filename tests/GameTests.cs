/*
 * Plays the game from start-up through scripted input, one xUnit fact per job, and checks the
 * scene, the UI screen, the printed output and the sounds. Each test creates its own Play in a
 * using block and calls play.Run with lines such as wait, press, hold, type or show, then asserts
 * on the returned text or on objects found in the live scene. The shared step arrays replay the
 * route to name entry, to driving and to the tow screen. The static properties read the bus, the
 * current screen and the placard straight from the scene. WithSettings runs a test with a
 * settings.xml file in place and removes it afterwards.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's jobs, played through the host program's scene as a player would.
/// </summary>
public class GameTests
{
	/// <summary>
	/// ToDriving is ToNameEntry plus a Return and 26 more seconds, and ToTowScreen is ToDriving
	/// plus waits of 16 and 50 seconds; later tests depend on these totals to reach each stage.
	/// </summary>
	static readonly string[] ToNameEntry = { "wait 6", "press Return", "wait 1.5" };
	static readonly string[] ToDriving = { "wait 6", "press Return", "wait 1.5", "press Return", "wait 26" };
	static readonly string[] ToTowScreen = { "wait 6", "press Return", "wait 1.5", "press Return", "wait 26", "wait 16", "wait 50" };

	static BusController Bus
	{
		get { return UnityEngine.Object.FindObjectOfType<BusController>(); }
	}

	/// <summary>
	/// Reads the class name of the current screen, so it throws when CurrentScreen is null; the
	/// tests check that case with Assert.Null on CurrentScreen instead.
	/// </summary>
	static string Screen
	{
		get { return MonoSingleton<UIController>.Instance.CurrentScreen.GetType().Name; }
	}

	static string Placard
	{
		// GameObject.Find returns only active objects, so this throws if the bus or its placard is
		// inactive or absent.
		get { return GameObject.Find("BusController(Clone)/Text_DriverName(Clone)").GetComponent<TextMesh>().text; }
	}

	/// <summary>
	/// Both scripts run on the same Play, but only the output of the second is returned, so
	/// assertions never see text printed while reaching the starting stage.
	/// </summary>
	static string Run(string[] first, params string[] then)
	{
		using (var play = new Play())
		{
			play.Run(first);
			return play.Run(then);
		}
	}

	[Fact]
	public void StartShowsSimulatorScreenWithBusPlacardAndCamera()
	{
		using (var play = new Play())
		{
			string output = play.Run("wait 1", "show");

			Assert.Contains("[sound] db_guitar_intro", output);
			Assert.Contains("ui: SimulatorScreen", output);
			Assert.Contains("placard: YOUR DRIVER / ", output);
			Assert.NotNull(GameObject.Find("BusController(Clone)/StandardCamera(Clone)"));
			Assert.Null(GameObject.Find("UI Root/Camera").GetComponent<Camera>().targetTexture);
		}
	}

	static void WithSettings(string xml, Action<Play> test)
	{
		// The file goes into the working directory before the Play is created, and the finally
		// block deletes it even when an assertion fails, so no later test starts with these
		// settings.
		File.WriteAllText("settings.xml", xml);
		try
		{
			using (var play = new Play())
				test(play);
		}
		finally
		{
			File.Delete("settings.xml");
		}
	}

	[Fact]
	public void SettingsPickVrCameraAndMirrorAndLogUnknownNodes()
	{
		WithSettings("<dbvr><camera>vr</camera><mirror>true</mirror><volume>3</volume></dbvr>", play =>
		{
			Assert.Contains("Failed parsing node", play.Run("wait 1"));
			Assert.Null(GameObject.Find("BusController(Clone)/StandardCamera(Clone)"));
			Assert.NotNull(GameObject.Find("UI Root/Camera").GetComponent<Camera>().targetTexture);
			Assert.True(OVRManager.display.mirrorMode);

			Assert.Contains("monitor quad shown", play.Run("wait 5", "press Return", "wait 1.5", "show"));
			Assert.Contains("monitor quad hidden", play.Run("press Return", "wait 1", "show"));
		});
	}

	[Fact]
	public void TitleFollowsSimulatorScreenAndOpensNameEntry()
	{
		using (var play = new Play())
		{
			play.Run("wait 4.5");
			Assert.Equal("SimulatorScreen", Screen);
			play.Run("wait 1");
			Assert.Equal("TitleScreen", Screen);
			play.Run("wait 0.5", "click PlayButton", "wait 1");
			Assert.Equal("NameEntryAndScoreScreen", Screen);
		}
		using (var play = new Play())
		{
			play.Run("wait 1", "press joystick button 0", "wait 1");
			Assert.Equal("TitleScreen", Screen);
			play.Run("click", "wait 1");
			Assert.Equal("NameEntryAndScoreScreen", Screen);
		}
	}

	[Fact]
	public void NameEntryTakesTenCharactersAndBackspaceThenSetsPlacard()
	{
		using (var play = new Play())
		{
			play.Run(ToNameEntry);
			// The name starts as JOCKO and is capped at ten characters, so of abcdefgh only abcde
			// are kept: 5 + 5 = 10.
			Assert.Contains("PlayerName: JOCKOabcde", play.Run("type abcdefgh", "wait 0.1", "show"));
			// Backspace removes the e and the typed é is not added, leaving JOCKOabcd, which the
			// placard shows in upper case after Return.
			Assert.Contains("PlayerName: JOCKOabcd", play.Run("press Backspace", "type \u00e9", "wait 0.1", "show"));
			play.Run("press Return", "wait 1");

			Assert.Equal("JOCKOABCD", Placard);
			Assert.Null(MonoSingleton<UIController>.Instance.CurrentScreen);
			Assert.False(Bus.IsControlEnabled);
		}
	}

	[Fact]
	public void IgnitionStrainsHeatGaugeThenHandsOverControl()
	{
		using (var play = new Play())
		{
			play.Run(ToNameEntry);
			string sounds = play.Run("press Return", "wait 21");
			// Splitting on the sound name gives one more piece than there are matches, so Length -
			// 1 counts the dbus-start sounds, which must number three.
			Assert.Equal(3, sounds.Split("[sound] dbus-start").Length - 1);
			Assert.Contains("[sound] dbus-engine (loop)", sounds);
			Assert.Contains("heat 5", play.Run("show"));
			Assert.False(Bus.IsControlEnabled);

			Assert.Contains("[sound] dbus-gas", play.Run("wait 4"));
			Assert.Matches("heat [0-9]°", play.Run("show"));
			Assert.True(Bus.IsControlEnabled);
		}
	}

	[Fact]
	public void DrivingAcceleratesSteersDriftsAndSlowsOffTheRoad()
	{
		using (var play = new Play())
		{
			play.Run(ToDriving);
			Vector3 segment = GameObject.Find("RoadSegment0(Clone)").transform.position;
			play.Run("hold UpArrow", "hold LeftArrow", "hold RightArrow", "wait 20");
			Assert.Equal(45f, Bus.ForwardVelocityMph);
			// With both arrows held, the bus ends at x = 2 to three decimal places; releasing one
			// arrow later must move it off that line.
			Assert.Equal(2f, Bus.transform.position.x, 3);
			Assert.NotEqual(segment.z, GameObject.Find("RoadSegment0(Clone)").transform.position.z);
			string shown = play.Run("show");
			Assert.Contains("speedometer 45.0 mph, heat 66°", shown);
			Assert.Contains("odometer: 0109.4", shown);

			play.Run("release LeftArrow", "wait 1");
			Assert.True(Bus.transform.position.x > 3f);
			play.Run("release RightArrow", "axis Horizontal -1", "wait 1");
			Assert.InRange(Bus.transform.position.x, 1f, 3f);
			Assert.Contains("steering wheel -", play.Run("show"));

			Assert.Contains("[sound] dbus-gravel (loop)", play.Run("axis Horizontal 0", "wait 8"));
			Assert.True(Bus.transform.position.x > 3f);
			Assert.True(Bus.ForwardVelocityMph < 45f);

			play.Run("release UpArrow", "wait 1");
			float coasting = Bus.ForwardVelocityMph;
			play.Run("axis Gas 1", "wait 1");
			// Gas at 1 after letting go of UpArrow must cost over 10 mph within one second
			// compared with coasting, which the test treats as braking.
			Assert.True(Bus.ForwardVelocityMph < coasting - 10f);
		}
	}

	[Fact]
	public void WipersSweepAndRestDoorOpensAndClosesAndVrRecentres()
	{
		WithSettings("<dbvr><camera>vr</camera></dbvr>", play =>
		{
			play.Run(ToDriving);
			string output = play.Run("press Space", "wait 0.5", "show");
			Assert.Contains("Headset view recentred", output);
			Assert.Matches("wipers [1-9][0-9]°", output);
			Assert.Contains("wipers 0°", play.Run("press Space", "wait 1", "show"));

			output = play.Run("press LeftControl", "wait 1.2", "press LeftControl", "show");
			Assert.Contains("[sound] dbus-dooropen", output);
			Assert.Contains("door open", output);
			Assert.Contains("door closed", play.Run("wait 0.5", "press joystick button 2", "show"));
		});
	}

	[Fact]
	public void ArrivalScoresPointAndShowsScoreWithContinuePopup()
	{
		using (var play = new Play())
		{
			play.Run(ToDriving);
			play.Host.Step = 0.5f;
			string output = play.Run("hold UpArrow", "hold LeftArrow", "hold RightArrow", "wait 28795", "show");

			Assert.Contains("[sound] dbus-point", output);
			Assert.Contains("Points: 00000001", output);
			Assert.Contains("DriveTime: 07:59", output);
			Assert.Contains("PlayerName: JOCKO", output);
			Assert.Contains("ui: ContinuePopup", output);
		}
	}

	[Fact]
	public void StoppedBusDiesIsTowedBackAndTowScreenLeadsToScore()
	{
		using (var play = new Play())
		{
			play.Run(ToDriving);
			play.Run("hold UpArrow", "wait 3", "release UpArrow", "hold DownArrow");
			Assert.Contains("[sound] dbus-die", play.Run("wait 17"));
			Assert.Contains("[sound] db_tow_sequence", play.Run("wait 20"));
			Assert.NotNull(GameObject.Find("Bus_Tow01(Clone)"));
			play.Run("wait 18");
			Assert.Equal(Bus.transform.position.x, GameObject.Find("BusController(Clone)/Towing_Lights(Clone)").transform.position.x);

			Assert.Contains("[sound] dbus-engine (loop)", play.Run("wait 12"));
			Assert.Equal("TowScreen", Screen);
			Assert.Null(GameObject.Find("Bus_Tow01(Clone)"));
			Assert.Equal(0f, Bus.TotalDistanceTraveled);

			play.Run("press Return", "wait 1");
			Assert.Equal("NameEntryAndScoreScreen", Screen);
			Assert.True(MonoSingleton<UIController>.Instance.GetWidget<ContinuePopup>().gameObject.activeSelf);
		}
	}

	[Fact]
	public void ContinuePopupCountsDownAndChoosesDrivingOrTitle()
	{
		// The popup is shown one second after Return with 12 left; the full run must play 13
		// countdown sounds followed by dbus-timeover.
		string output = Run(ToTowScreen, "press Return", "wait 1", "show", "wait 12");
		Assert.Contains("TimeLeft: 12", output);
		Assert.Equal(13, output.Split("[sound] dbus-countdown").Length - 1);
		Assert.Contains("[sound] dbus-timeover", output);

		using (var play = new Play())
		{
			play.Run(ToTowScreen);
			play.Run("press Return", "wait 1", "click YesButton", "wait 1");
			Assert.Null(MonoSingleton<UIController>.Instance.CurrentScreen);
			Assert.Equal("JOCKO", Placard);

			play.Run("wait 40", "wait 50", "press Return", "wait 1");
			Assert.Contains("DriveTime: 00:02", play.Run("show"));
			Assert.Contains("[sound] dbus-timeover", play.Run("click NoButton", "wait 1"));
			Assert.Equal("TitleScreen", Screen);
			Assert.Contains("PlayerName: JOCKO", play.Run("press Return", "wait 1.5", "type X", "show"));
		}
	}
}

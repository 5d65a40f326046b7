/*
 * Checks the bus rule classes on hand-built objects: odometer wheel turns, clock digit UVs, the
 * state controller's exit-then-enter order, pooled audio sources and the looping road. Components
 * whose lists come through GameHost.Set sit on an inactive object until those lists are in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RulesTests
{
	// The wheel's turn about x, in degrees, compared modulo a full turn.
	static void AssertTurn(float expected, Transform wheel)
	{
		Quaternion q = wheel.localRotation;
		// Turning θ about x gives q = (sin θ/2, 0, 0, cos θ/2), so twice Atan2(x, w) is θ;
		// IEEERemainder folds the gap into ±180 degrees.
		double actual = 2.0 * Math.Atan2(q.x, q.w) * 180.0 / Math.PI;
		Assert.InRange(Math.Abs(Math.IEEERemainder(actual - expected, 360.0)), 0.0, 0.1);
	}

	[Fact]
	public void OdometerWheelsShowDigitsAndRollOverOnlyAsTheWheelBelowPassesNine()
	{
		Engine.Reset();
		var w = new Transform[6];
		for (int i = 0; i < w.Length; ++i)
			w[i] = new GameObject("wheel" + i).transform;
		var odometer = new BusOdometer(100f, w[0], w[1], w[2], w[3], w[4], w[5]);

		odometer.SetValue(23.4f);
		// At -36 degrees per digit these read 4, 3, 2, 1, 0 from the first wheel up.
		float[] steady = { -144f, -108f, -72f, -36f, 0f };
		for (int i = 0; i < steady.Length; ++i)
			AssertTurn(steady[i], w[i]);

		odometer.SetValue(-0.05f);
		// The first wheel sits at 9.5 digits (-342), the next two follow half a digit past nine
		// because each wheel below is past nine, the fourth turns half a digit (-18), and the
		// fifth holds.
		float[] rolling = { -342f, -342f, -342f, -18f, 0f };
		for (int i = 0; i < rolling.Length; ++i)
			AssertTurn(rolling[i], w[i]);
	}

	[Fact]
	public void ClockDigitMeshesShowTheTime()
	{
		var meshes = new Mesh[4];
		for (int i = 0; i < meshes.Length; ++i)
			meshes[i] = new Mesh { uv = new[] { new Vector2(0, 0), new Vector2(0.09765625f, 0), new Vector2(0, 1), new Vector2(0.09765625f, 1) } };
		var clock = new BusClock(meshes[0], meshes[1], meshes[2], meshes[3]);

		foreach (var time in new[] { new DateTime(2000, 1, 1, 17, 48, 0), new DateTime(2000, 1, 1, 9, 5, 0) })
		{
			clock.SetTime(time);
			int[] digits = { time.Hour / 10, time.Hour % 10, time.Minute / 10, time.Minute % 10 };
			for (int i = 0; i < meshes.Length; ++i)
			{
				// Digit d moves the quad's u range to [d·w, (d+1)·w] for the starting width w;
				// 09:05 shows that leading zeros take the first strip.
				float left = digits[i] * 0.09765625f, right = (digits[i] + 1) * 0.09765625f;
				Assert.Equal(new[] { left, right, left, right }, Array.ConvertAll(meshes[i].uv, v => v.x));
				Assert.Equal(new[] { 0f, 0f, 1f, 1f }, Array.ConvertAll(meshes[i].uv, v => v.y));
			}
		}
	}

	abstract class Recording : IState
	{
		public List<string> Log;

		public override void Enter(IDictionary<string, string> propertyBag)
		{
			Log.Add(GetType().Name + " enter " + propertyBag["n"]);
		}

		public override void Update()
		{
		}

		public override void Exit()
		{
			Log.Add(GetType().Name + " exit");
		}
	}

	class First : Recording
	{
	}

	class Second : Recording
	{
	}

	[Fact]
	public void StateChangeExitsTheCurrentStateThenEntersTheNewOneWithThePropertyBag()
	{
		var log = new List<string>();
		var controller = new StateController();
		controller.RegisterState(new First { Log = log });
		controller.RegisterState(new Second { Log = log });

		controller.ChangeState<First>(new Dictionary<string, string> { { "n", "1" } });
		controller.ChangeState<Second>(new Dictionary<string, string> { { "n", "2" } });

		// Nothing exits before First, because no state was current yet.
		Assert.Equal(new[] { "First enter 1", "First exit", "Second enter 2" }, log);
	}

	[Fact]
	public void AudioPlaysNamedClipsAndRecyclesFinishedSources()
	{
		Engine.Reset();
		var go = new GameObject("JankyAudio");
		go.SetActive(false);
		var audio = go.AddComponent<JankyAudio>();
		GameHost.Set(audio, "_audioClips", new List<AudioClip> { AudioClip.Create("dbus-gas", 44100, 1, 44100, false) });
		go.SetActive(true);
		Engine.Frame(0.1f);

		AudioSource source = audio.Play("dbus-gas");
		Assert.True(source.isPlaying);
		Assert.Equal("dbus-gas", source.clip.name);
		Assert.Null(audio.Play("no-such-clip"));

		Engine.Frame(0.5f);
		Assert.True(source.gameObject.activeSelf);
		Assert.NotNull(source.clip);

		// The clip is 44100 samples at 44100 Hz, one second, so the source still holds it at 0.5 s
		// and has been parked and is reused by 1.5 s.
		Engine.Frame(1f);
		Assert.False(source.gameObject.activeSelf);
		Assert.Null(source.clip);
		Assert.Same(source, audio.Play("dbus-gas"));
	}

	[Fact]
	public void RoadSegmentsMoveWithTheBusAndLoopBothWays()
	{
		Engine.Reset();
		var busObject = new GameObject("Bus");
		Engine.MakeAsset(busObject);
		var bus = busObject.AddComponent<BusController>();
		var prefabs = new List<GameObject>();
		for (int i = 0; i < 5; ++i)
		{
			prefabs.Add(new GameObject("RoadSegment" + i));
			Engine.MakeAsset(prefabs[i]);
		}
		var go = new GameObject("Road");
		go.SetActive(false);
		var road = go.AddComponent<RoadSegmentController>();
		GameHost.Set(road, "_segmentPrefabs", prefabs);
		go.SetActive(true);
		road.BusControl = bus;
		var segments = (List<Transform>)GameHost.Field(road, "_segmentTransforms");

		GameHost.Set(bus, "_currentVelocityMph", 45f);
		Engine.Frame(1f);
		Assert.Equal(11, segments.Count);
		for (int i = 0; i < segments.Count; ++i)
			Assert.Equal((i - 5) * 50f - 20.1168f + (i == 0 ? 550f : 0f), segments[i].position.z, 0.001);

		bus.IsTowing = true;
		GameHost.Set(bus, "_currentVelocityMph", -30f);
		Engine.Frame(1f);
		for (int i = 0; i < segments.Count; ++i)
			Assert.Equal((i - 5) * 50f - 20.1168f + 13.4112f, segments[i].position.z, 0.001);
	}
}

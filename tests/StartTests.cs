using UnityEngine;
using Xunit;

public class StartTests
{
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
}

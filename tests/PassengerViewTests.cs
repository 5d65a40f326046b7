/*
 * Runs the example program as a separate dotnet process in a temporary folder whose settings.xml
 * sets the camera to vr, and types a key script into its input. It checks that C opens the
 * plug-in's child window and a second C closes it, and that only the show before the close prints
 * the passenger view.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class PassengerViewTests
{
	// The plug-in prints from native code, so the program runs as its own process here.
	[Fact]
	public void COpensPassengerWindowThatFollowsTheEyeAnchorAndCAgainClosesIt()
	{
		string folder = Directory.CreateTempSubdirectory().FullName;
		File.WriteAllText(Path.Combine(folder, "settings.xml"), "<dbvr><camera>vr</camera></dbvr>");
		var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\"")
		{
			WorkingDirectory = folder,
			RedirectStandardInput = true,
			RedirectStandardOutput = true
		};
		using (Process program = Process.Start(start))
		{
			program.StandardInput.Write("wait 6\npress Return\nwait 1.5\npress Return\nwait 26\npress C\nwait 1\nshow\npress C\nwait 1\nshow\n");
			// Closing input ends the script; output is read to its end before WaitForExit so a
			// full pipe cannot stall the program.
			program.StandardInput.Close();
			string output = program.StandardOutput.ReadToEnd();
			program.WaitForExit();
			Directory.Delete(folder, true);

			Assert.Contains("[plug-in] child window opened, 640x360", output);
			Assert.Contains("Created child window", output);
			Assert.Single(Regex.Matches(output, "texture 0x[0-9a-f]+ handed"));
			Assert.Contains("passenger view: at (2.00, 1.60, 0.55)", output);
			Assert.Contains("[plug-in] child window closed", output);
			Assert.Single(Regex.Matches(output, "passenger view"));
		}
	}
}

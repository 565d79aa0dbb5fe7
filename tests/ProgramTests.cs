/*
 * End-to-end tests that start RalmeNex.exe or MultiBrowser.exe under mono with a fresh
 * remote-control port and then drive them over HTTP.
 */
using Xunit;

namespace RalmeNex.Tests
{
	public class ProgramTests
	{
		[Fact]
		public void RalmeNexOpensItsWindowAnswersAndEndsOnClose()
		{
			var port = Http.FreePort();
			using(var program = Processes.Mono($"RalmeNex.exe -remotecontrol {port}"))
			{
				// Retried until the process serves requests and MainView is open.
				Assert.True(Processes.WaitUntil(() => Http.Status("/AssertProperty/MainView/Text/RalmeNex", port) == 200));
				Assert.Equal(404, Http.Status("/AssertProperty/MainView/Visible/false", port));
				// Expects 200 although the control is missing: the lookup fails later on the
				// window thread and becomes the error message that is checked below.
				Assert.Equal(200, Http.Status("/Click/MainView/NoSuchControl", port));
				// The window still answers while the error's message box is open.
				Assert.Equal(200, Http.Status("/AssertProperty/MainView/Text/RalmeNex", port));
				Assert.Equal(200, Http.Status("/AssertMessageBox", port));
				Assert.Equal(200, Http.Status("/Close", port));
				Assert.True(program.WaitForExit(20000));
			}
		}

		[Fact]
		public void MultiBrowserStartsRalmeNexWithTheSwitchAfterItsArguments()
		{
			var port = Http.FreePort();
			using(var launcher = Processes.Mono($"MultiBrowser.exe -remotecontrol {port}"))
			{
				Assert.True(launcher.WaitForExit(20000));
			}

			Assert.True(Processes.WaitUntil(() => Http.Status("/AssertProperty/MainView/Text/RalmeNex", port) == 200));
			// Exactly one RalmeNex process carries the port, and its command line ends with
			// -multibrowser.
			var commandLine = Assert.Single(Processes.CommandLines($"RalmeNex.exe -remotecontrol {port}"));
			Assert.EndsWith($"-remotecontrol {port} -multibrowser", commandLine);
			Assert.Equal(200, Http.Status("/Close", port));
		}
	}
}

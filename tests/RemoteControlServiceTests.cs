/*
 * Tests of the remote-control routes, served inside this test process by the service that Http
 * starts, so they share the bus instances, ErrorMessageService and the browsers folder. Each test
 * checks a status code or an effect seen on the bus, in files or in open forms.
 */
using RalmeNex.API;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace RalmeNex.Tests
{
	public class RemoteControlServiceTests
	{
		[Fact]
		public void LaunchedBrowsersAreRecordedByUserAgentUntilCleared()
		{
			// The header was TestBrowser/58, yet useragent=TestBrowser finds it, while
			// OtherBrowser gives 404.
			Assert.Equal(200, (int)Http.Send("/Browser/Chrome58", userAgent: "TestBrowser/58").StatusCode);
			Assert.Equal(200, Http.Status("/AssertBrowser?useragent=TestBrowser"));
			Assert.Equal(404, Http.Status("/AssertBrowser?useragent=OtherBrowser"));
			Assert.Equal(200, Http.Status("/ClearBrowsers"));
			Assert.Equal(404, Http.Status("/AssertBrowser?useragent=TestBrowser"));
			Assert.Equal(200, Http.Status("/Browser"));
		}

		[Fact]
		public void AShownErrorIsReportedOnceUntilCleared()
		{
			// Set directly, because Show would block on a message box.
			ErrorMessageService.LastMessage = "Failed";
			Assert.Equal(200, Http.Status("/AssertMessageBox"));
			// The repeat gives 404, so a successful check consumes the message.
			Assert.Equal(404, Http.Status("/AssertMessageBox"));
			ErrorMessageService.LastMessage = "Failed";
			Assert.Equal(200, Http.Status("/ClearMessageBox"));
			Assert.Equal(404, Http.Status("/AssertMessageBox"));
		}

		[Fact]
		public async Task BrowserImagesAreServedFromTheBrowsersFolder()
		{
			// The request path is the bare file name, dots included, and the file is served from a
			// browsers folder beside the assembly.
			var folder = Path.Combine(BrowserManager.GetBrowserManager().BrowserBasePath, "browsers");
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(Path.Combine(folder, "Chrome58.zip"), new byte[] { 1, 2, 3 });
			File.WriteAllBytes(Path.Combine(folder, "IE11.Win7.VirtualBox.zip"), new byte[] { 4, 5 });

			Assert.Equal(new byte[] { 1, 2, 3 }, await Http.Send("/Chrome58.zip").Content.ReadAsByteArrayAsync());
			Assert.Equal(new byte[] { 4, 5 }, await Http.Send("/IE11.Win7.VirtualBox.zip").Content.ReadAsByteArrayAsync());
			Directory.Delete(folder, true);
		}

		[Fact]
		public void AScriptIsPutOnTheBus()
		{
			string script = null;
			EventHandler<BusEventArgs<ExecuteJavascriptRequested>> handler = (sender, e) => script = e.Message.Script;
			Bus<ExecuteJavascriptRequested>.Instance.MessageRecieved += handler;
			// The & and the quotes arrive intact only if the form body is URL-decoded exactly
			// once.
			var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "script", "alert('a & b');" } });
			Assert.Equal(200, (int)Http.Send("/ExecuteJavascript", form: form).StatusCode);
			// The handler is removed at once because the bus outlives the test, so the script must
			// have arrived before the answer.
			Bus<ExecuteJavascriptRequested>.Instance.MessageRecieved -= handler;
			Assert.Equal("alert('a & b');", script);
		}

		[Fact]
		public void ARequestLeavesNoHandlerOnTheBus()
		{
			// The event's delegate sits in a private field of the same name, and a null one counts
			// as no subscribers; equal counts after two requests show that a request leaves no
			// subscriber behind.
			var field = typeof(Bus<RequestProgramClose>).GetField("MessageRecieved", BindingFlags.Instance | BindingFlags.NonPublic);
			Func<int> closeHandlers = () => ((Delegate)field.GetValue(Bus<RequestProgramClose>.Instance))?.GetInvocationList().Length ?? 0;
			Assert.Equal(200, Http.Status("/Browser"));
			var handlers = closeHandlers();
			Assert.Equal(200, Http.Status("/Browser"));
			Assert.Equal(handlers, closeHandlers());
		}

		[Fact]
		public void APathThatNoRouteHasIsNotFound()
		{
			Assert.Equal(404, Http.Status("/Click/TestView"));
		}

		[Fact]
		public void ClickTypeAndSelectReachTheControlsOfTheOpenView()
		{
			var clicks = 0;
			var shown = new ManualResetEventSlim();
			// The form runs on its own STA thread through ApplicationWrapper.Run, as in the
			// program, and requests start only after Shown, so the form is among the open forms.
			var window = new Thread(() =>
			{
				var button = new Button { Name = "Save" };
				button.Click += (sender, e) => clicks++;
				var choice = new ComboBox { Name = "Choice", DropDownStyle = ComboBoxStyle.DropDownList };
				choice.Items.AddRange(new object[] { "One", "Two" });
				var tools = new Panel { Name = "Tools" };
				tools.Controls.AddRange(new Control[] { button, choice });
				var view = new Form { Name = "TestView" };
				view.Controls.AddRange(new Control[] { new TextBox { Name = "Input" }, tools });
				view.Shown += (sender, e) => shown.Set();
				ApplicationWrapper.Run(view);
			}) { IsBackground = true };
			window.SetApartmentState(ApartmentState.STA);
			window.Start();
			Assert.True(shown.Wait(30000));

			Assert.Equal(200, Http.Status("/Click/TestView/Save"));
			// Save is found both by the whole-form search and through the Tools panel.
			Assert.Equal(200, Http.Status("/Click/TestView/Tools/Save"));
			Assert.Equal(200, Http.Status("/Type/TestView/Input?input=hello%20world"));
			Assert.Equal(200, Http.Status("/AssertProperty/TestView/Input/Text/hello%20world"));
			Assert.Equal(404, Http.Status("/AssertProperty/TestView/Input/Text/42"));
			// Both clicks have run by now: queued work runs in order on the window thread, and the
			// property answers waited for work queued after the clicks.
			Assert.Equal(2, clicks);

			Assert.Equal(200, Http.Status("/Select/TestView/Choice/Two"));
			Assert.Equal(200, Http.Status("/AssertProperty/TestView/Tools/Choice/SelectedItem/Two"));
			// This path names the sub-view Tools before the view TestView.
			Assert.Equal(200, Http.Status("/Select/Tools/TestView/Choice/One"));
			Assert.Equal(200, Http.Status("/AssertProperty/TestView/Tools/Choice/SelectedItem/One"));
		}
	}
}

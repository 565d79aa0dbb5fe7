/*
 * Screen-recording tests driven through the bus. Record sends a start for a 320 by 240 file and
 * waits two seconds, and Probe waits until no process names the file before ffprobe reads the
 * file's size.
 */
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace RalmeNex.Tests
{
	public class ScreenRecorderServiceTests
	{
		// One recorder listens on the bus, as in the program.
		private static readonly ScreenRecorderService recorder = new ScreenRecorderService();

		[Fact]
		public void RecordsTheDisplayIntoANewFolderUntilStopped()
		{
			// The file's folder does not exist yet, so the recording has to create it.
			var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "screen.mp4");
			Record(file);
			Bus<ScreenRecordingStopRequested>.Instance.SendMessage(this, new ScreenRecordingStopRequested());

			Assert.Equal("320,240", Probe(file));
		}

		[Fact]
		public void ASecondStartEndsTheFirstRecording()
		{
			var first = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
			var second = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
			Record(first);
			// A second start with no stop in between must still leave the first file complete.
			Record(second);
			Bus<ScreenRecordingStopRequested>.Instance.SendMessage(this, new ScreenRecordingStopRequested());

			Assert.Equal("320,240", Probe(first));
			Assert.Equal("320,240", Probe(second));
		}

		[Fact]
		public void AStartRightAfterAStopRecordsUntilTheNextStop()
		{
			var first = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
			var second = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
			Record(first);
			// The stop ends the recording on the thread pool; while the pool is busy, the start comes first.
			var busy = new ManualResetEventSlim();
			// Queues 64 blocked work items to keep the pool busy until busy.Set.
			for(var i = 0; i < 64; i++)
				ThreadPool.QueueUserWorkItem(_ => busy.Wait());
			Bus<ScreenRecordingStopRequested>.Instance.SendMessage(this, new ScreenRecordingStopRequested());
			Bus<ScreenRecordingStartRequested>.Instance.SendMessage(this, new ScreenRecordingStartRequested { Filename = second, Width = 320, Height = 240 });
			busy.Set();
			Thread.Sleep(2000);

			// One process names the second file, so the delayed stop did not end the new
			// recording.
			Assert.Single(Processes.CommandLines(second));
			Bus<ScreenRecordingStopRequested>.Instance.SendMessage(this, new ScreenRecordingStopRequested());
			Assert.Equal("320,240", Probe(first));
			Assert.Equal("320,240", Probe(second));
		}

		private void Record(string file)
		{
			Bus<ScreenRecordingStartRequested>.Instance.SendMessage(this, new ScreenRecordingStartRequested { Filename = file, Width = 320, Height = 240 });
			// Gives the recording time to get going before the next message.
			Thread.Sleep(2000);
		}

		/// <summary>
		/// Waits for the recorder to let go of the file; with csv=p=0 the output is just
		/// width,height, for example 320,240.
		/// </summary>
		private static string Probe(string file)
		{
			Assert.True(Processes.WaitUntil(() => Processes.CommandLines(file).Length == 0), "ffmpeg still records " + file);
			using(var ffprobe = Process.Start(new ProcessStartInfo("ffprobe", $"-v error -show_entries stream=width,height -of csv=p=0 \"{file}\"") { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				return ffprobe.StandardOutput.ReadToEnd().Trim();
			}
		}
	}
}

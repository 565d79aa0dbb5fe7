/*
 * Starts and stops screen recordings with ffmpeg when start and stop messages arrive on the
 * message bus. Depending on the platform, a start either runs an NReco converter on its own thread
 * or launches an ffmpeg process directly, and keeps that handle in a field. A stop copies the
 * service, clears the fields, and ends the copy's recording on a background worker. A start that
 * finds a recording still held stops it on the calling thread first.
 */
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using log4net;
using NReco.VideoConverter;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace RalmeNex.Services
{
	public class ScreenRecorderService
	{
		/// <summary>
		/// Each instance subscribes itself to both bus messages, so every constructed service
		/// reacts to every start and stop.
		/// </summary>
		public ScreenRecorderService()
		{
			NReco.VideoConverter.License.SetLicenseKey("YOUR_LICENSE_OWNER", "YOUR_LICENSE_KEY");
			Bus<ScreenRecordingStartRequested>.Instance.MessageRecieved += ScreenRecordingStartRequested;
			Bus<ScreenRecordingStopRequested>.Instance.MessageRecieved += ScreenRecordingStopRequested;
		}

		private FFMpegConverter fFMpegConverter;

		private Process process; 

		private readonly ILog log = LogManager.GetLogger(typeof(ScreenRecorderService));

		private void ScreenRecordingStopRequested(object sender, BusEventArgs<ScreenRecordingStopRequested> e)
		{
			// The worker stops the recording that runs now, on a copy of this service, so a start that
			// comes before the worker runs keeps its new recording.
			var recording = (ScreenRecorderService)MemberwiseClone();
			// Clearing the fields here means a later start finds no recording and does not try to
			// stop it a second time.
			fFMpegConverter = null;
			process = null;

			var stopWorker = new BackgroundWorker();
			stopWorker.DoWork += recording.StopWorker_DoWork;
			stopWorker.RunWorkerAsync();
		}

		private void StopWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			if(fFMpegConverter != null)
			{
				// When Stop reports failure, Abort is used to end the conversion.
				if(!fFMpegConverter.Stop())
				{
					fFMpegConverter.Abort();
				}

				fFMpegConverter = null;
			}

			if(process != null)
			{
				if(!process.HasExited)
				{
					// ffmpeg is started with redirected input, so sending "q" on stdin tells it to
					// quit and finish the file; Close would only release the handle.
					if(process.StartInfo.RedirectStandardInput)
					{
						process.StandardInput.WriteLine("q\n");
						process.StandardInput.Close();
					}
					else
					{
						process.Close();
					}
				}

				process = null;
			}
		}

		/// <summary>
		/// Backslashes are doubled before quotes are escaped, so the backslash added for a quote is
		/// not doubled again: a"b\c becomes a\"b\\c. A null value is returned as null.
		/// </summary>
		private static string EscapeArgument(string value)
		{
			if(value == null)
				return value;

			return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		private void ScreenRecordingStartRequested(object sender, BusEventArgs<ScreenRecordingStartRequested> e)
		{
			if(fFMpegConverter != null || process != null)
			{
				// A second start first stops the running recording on this thread, so the new one
				// begins only after the old one was told to end.
				StopWorker_DoWork(this, null);
			}

			// For a bare file name the directory is empty, so no directory is created.
			var directory = Path.GetDirectoryName(e.Message.Filename);
			if(!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
				Directory.CreateDirectory(directory);

			switch(PlatformHelper.RunningPlatform())
			{
				case Platform.Other:
				{
					// The converter grabs the desktop through gdigrab and writes webm output with
					// the yuv420p pixel format.
					fFMpegConverter = new FFMpegConverter();

					var inputFormat = string.Empty;
					var settings = new ConvertSettings();
					switch(PlatformHelper.RunningPlatform())
					{
						case Platform.Linux:
							inputFormat = "x11grab";
							break;
						case Platform.Mac:
							inputFormat = "avfoundation";
							settings.CustomInputArgs = "-i \"0:0\"";
							break;
						case Platform.Other:
							inputFormat = "gdigrab";
							settings.CustomOutputArgs = "-pix_fmt yuv420p";
							break;
					}

					// ConvertMedia blocks while ffmpeg records, so it runs on its own thread, and
					// any failure is only logged at debug level.
					var ffmpegThread = new Thread(() =>
					{
						try
						{
							fFMpegConverter.ConvertMedia("desktop",
								inputFormat,
								e.Message.Filename,
								"webm",
								settings);
						}
						catch(Exception ex)
						{
							log.Debug("Screen recording failed", ex);
						}
					});

					ffmpegThread.Start();
					break;
				}
				case Platform.Linux:
				{
					try
					{
						process = new Process();
						process.StartInfo.FileName = @"/usr/bin/ffmpeg";
						// Records display :0.0 from offset 0,0 at the requested size and 25 frames
						// per second.
						process.StartInfo.Arguments = $"-video_size {e.Message.Width}x{e.Message.Height} -framerate 25 -f x11grab -i :0.0+0,0 \"{EscapeArgument(e.Message.Filename)}\"";
						// Redirected stdin lets the stop send "q". Redirection requires
						// UseShellExecute to be false.
						process.StartInfo.RedirectStandardInput = true;
						process.StartInfo.UseShellExecute = false;

						process.Start();
					}
					catch(Exception ex)
					{
						log.Debug("Screen recording failed", ex);
					}

					break;
				}
				case Platform.Mac:
				{
					try
					{
						process = new Process();
						// No path is given, so ffmpeg is looked up through the search path.
						process.StartInfo.FileName = @"ffmpeg";
						// Captures avfoundation video device 0 without setting a size or frame
						// rate.
						process.StartInfo.Arguments = $"-f avfoundation -i \"0\" \"{EscapeArgument(e.Message.Filename)}\"";
						process.StartInfo.RedirectStandardInput = true;
						process.StartInfo.UseShellExecute = false;

						process.Start();
					}
					catch(Exception ex)
					{
						log.Debug("Screen recording failed", ex);
					}

					break;
				}
			}
		}
	}
}

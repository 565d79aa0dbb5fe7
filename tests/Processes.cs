/*
 * Process helpers for the end-to-end tests; CommandLines reads the Linux /proc folder, and
 * WaitUntil polls for up to 30 seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace RalmeNex.Tests
{
	public static class Processes
	{
		public static string BuildFolder => AppDomain.CurrentDomain.BaseDirectory;

		public static Process Mono(string arguments)
		{
			return Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false, WorkingDirectory = BuildFolder });
		}

		public static string[] CommandLines(string containing)
		{
			// NUL separators become spaces, and unreadable entries, such as folders that are not
			// processes, give an empty line.
			return Directory.GetDirectories("/proc")
				.Select(folder => { try { return File.ReadAllText(Path.Combine(folder, "cmdline")).Replace('\0', ' ').Trim(); } catch(Exception) { return ""; } })
				.Where(commandLine => commandLine.Contains(containing))
				.ToArray();
		}

		public static bool WaitUntil(Func<bool> condition)
		{
			// A condition that throws counts as false, after a 200 ms pause.
			return SpinWait.SpinUntil(() => { try { return condition(); } catch(Exception) { Thread.Sleep(200); return false; } }, 30000);
		}
	}
}

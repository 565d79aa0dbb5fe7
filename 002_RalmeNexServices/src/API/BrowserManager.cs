/*
 * One shared instance exposes the folder of the assembly declaring BrowserManager, fixed when that
 * instance is built.
 */
using System.IO;

namespace RalmeNex.API
{
	public class BrowserManager
	{
		private static readonly BrowserManager browserManager = new BrowserManager();

		public static BrowserManager GetBrowserManager()
		{
			return browserManager;
		}

		public string BrowserBasePath { get; } = Path.GetDirectoryName(typeof(BrowserManager).Assembly.Location);
	}
}

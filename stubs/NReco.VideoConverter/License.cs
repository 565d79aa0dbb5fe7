// Stand-in for NReco.VideoConverter's License (stubs/NReco.VideoConverter): keeps the key it is given; this
// stand-in accepts no key, so FFMpegConverter refuses to convert.
namespace NReco.VideoConverter
{
	public static class License
	{
		internal static string Owner { get; private set; }

		public static void SetLicenseKey(string owner, string key)
		{
			Owner = owner;
		}
	}
}

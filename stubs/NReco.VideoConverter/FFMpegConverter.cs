// Stand-in for NReco.VideoConverter's FFMpegConverter (stubs/NReco.VideoConverter): its licence check stays in
// force and no key is valid for it, so ConvertMedia refuses and no conversion is ever running.
using System;

namespace NReco.VideoConverter
{
	public class FFMpegConverter
	{
		public void ConvertMedia(string inputFile, string inputFormat, string outputFile, string outputFormat, ConvertSettings settings)
		{
			throw new InvalidOperationException($"The licence key of '{License.Owner}' is not valid.");
		}

		public bool Stop()
		{
			return false;
		}

		public void Abort()
		{
		}
	}
}

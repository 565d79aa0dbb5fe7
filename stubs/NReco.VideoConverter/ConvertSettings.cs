// Stand-in for NReco.VideoConverter's ConvertSettings (stubs/NReco.VideoConverter).
namespace NReco.VideoConverter
{
	public class ConvertSettings
	{
		public string CustomInputArgs { get; set; }

		public string CustomOutputArgs { get; set; }
	}
}

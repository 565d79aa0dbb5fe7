/*
 * Operating systems that PlatformHelper tells apart; Windows and anything else fall under Other.
 */
namespace RalmeNex.Shared.Enums
{
	public enum Platform
	{
		Linux,
		Mac,
		Other
	}
}

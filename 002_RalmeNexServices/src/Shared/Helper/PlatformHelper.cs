using RalmeNex.Shared.Enums;
using System;
using System.IO;

namespace RalmeNex.Shared.Helper
{
	public static class PlatformHelper
	{
		public static Platform RunningPlatform()
		{
			switch(Environment.OSVersion.Platform)
			{
				case PlatformID.Unix:
					// Mono reports a Mac as Unix too; only a Mac has these folders.
					return Directory.Exists("/Applications") && Directory.Exists("/System") ? Platform.Mac : Platform.Linux;
				case PlatformID.MacOSX:
					return Platform.Mac;
				default:
					return Platform.Other;
			}
		}
	}
}

/*
 * Sets up basic log4net logging, starts remote control on the port that follows -remotecontrol
 * when that switch is given, creates the screen recorder, then runs MainView through
 * ApplicationWrapper.
 */
using log4net.Config;
using RalmeNex.UI;
using System;

namespace RalmeNex.Services
{
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			BasicConfigurator.Configure();
			var remoteControl = Array.IndexOf(args, "-remotecontrol");
			if(remoteControl >= 0)
				RemoteControlService.Start(int.Parse(args[remoteControl + 1]));

			new ScreenRecorderService();
			ApplicationWrapper.Run(new MainView());
		}
	}
}
